/*
 * Gives CollectionCell a concrete, non-generic type with int as its argument.
 */
using DG.Tweening;
using Rebellion.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class IntCollectionCell : CollectionCell<int> { }
}
