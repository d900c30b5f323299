using UnityEngine;

namespace Rebellion.Item
{
    /// <summary>
    /// Item state built from static table data. Only Level and Quality can change after
    /// construction.
    /// </summary>
    [System.Serializable]
    public class ItemBase
    {
        /// <summary>
        /// 武器类型
        /// </summary>
        protected ItemKind _itemType;

        /// <summary>
        /// 武器Id
        /// </summary>
        protected int _id;

        /// <summary>
        /// 武器等级
        /// </summary>
        protected int _level;

        /// <summary>
        /// 武器品质
        /// </summary>
        protected ItemQuality _quality;

        /// <summary>
        /// 武器预制物路径
        /// </summary>
        protected string _prefab;

        /// <summary>
        /// 武器静态表数据
        /// </summary>
        protected ItemDataBase _data;
        
        /// <summary>
        /// 武器类型
        /// </summary>
        public ItemKind ItemType => _itemType;

        /// <summary>
        /// 武器Id
        /// </summary>
        public int Id => _id;

        /// <summary>
        /// 武器等级
        /// </summary>
        public virtual int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// 武器品质
        /// </summary>
        public ItemQuality Quality
        {
            get { return _quality; }
            set { _quality = value; }
        }

        /// <summary>
        /// 武器预制物路径
        /// </summary>
        public string Prefab => _prefab;

        /// <summary>
        /// 物品静态表数据
        /// </summary>
        public ItemDataBase ItemDataBase => _data;

        /// <summary>
        /// itemDataBase must be non-null. Id, Prefab and Type are copied once here, so later edits
        /// to the table object do not reach them. Type is cast to ItemKind without a range check.
        /// </summary>
        public ItemBase(ItemDataBase itemDataBase, int level, ItemQuality quality)
        {
            this._data = itemDataBase;
            this._id = itemDataBase.Id;
            this._level = level;
            this._quality = quality;
            this._itemType = (ItemKind) this._data.Type;
            this._prefab = itemDataBase.Prefab;
        }
       
    }
}
