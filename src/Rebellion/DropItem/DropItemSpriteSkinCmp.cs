/*
 * Draws a drop with one sprite on both an icon renderer and a shadow renderer, keeping the shadow
 * at a fixed offset from the icon. Awake measures that offset from the prefab's layout. Init loads
 * the item's texture into both renderers, aligns the icon by its pivot and then places the shadow
 * by the offset.
 */
using Rebellion.AssetBundles;
using Rebellion.Item;
using UnityEngine;

namespace Rebellion.DropItem
{
    public class DropItemSpriteSkinCmp : ADropItemSkinCmp
    {
        private SpriteRenderer _icon;
        private SpriteRenderer _shadow;
        private Vector2 _posOffect;

        private void Awake()
        {
            _icon = transform.Find("Icon").GetComponent<SpriteRenderer>();
            _shadow = transform.Find("Shadow").GetComponent<SpriteRenderer>();

            // The z part is dropped when the offset is stored as a 2D vector.
            _posOffect = _shadow.transform.position - _icon.transform.position;
        }

        public override void Init(ItemBase item)
        {
            Sprite sprite = AssetBundleManager.LoadAsset<Sprite>(item.ItemDataBase.Texture);

            _icon.sprite = sprite;
            _shadow.sprite = sprite;

            global::Utils.GeometryUtils.AlignByPivot(_icon);

            // This runs after alignment, so the shadow follows wherever the alignment left the
            // icon.
            _shadow.transform.localPosition = (Vector2)_icon.transform.localPosition + _posOffect;
        }
    }
}
