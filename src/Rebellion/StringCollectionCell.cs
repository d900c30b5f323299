/*
 * Gives CollectionCell a concrete, non-generic type with string as its argument.
 */
using UnityEngine;
using UnityEngine.Events;
namespace Rebellion
{
    public class StringCollectionCell : CollectionCell<string> { }
}
