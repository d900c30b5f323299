/*
 * Abstract component that sets up a drop item's visuals from the item it shows.
 */
using Rebellion.Item;
using UnityEngine;
namespace Rebellion.DropItem
{
    public abstract class ADropItemSkinCmp : MonoBehaviour
    {
        public abstract void Init(ItemBase item);
    }
}
