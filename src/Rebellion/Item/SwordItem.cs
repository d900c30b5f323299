/*
 * Sword weapon item whose only addition is a typed view of its data; SwordData is null if the data
 * is of another type.
 */
namespace Rebellion.Item
{
/// <param name="data">剑初始数据</param>
/// <param name="level">剑的初始等级</param>
    public class SwordItem : WeaponItem
    {
        public SwordData SwordData => _data as SwordData;
        public SwordItem(SwordData data, int level, ItemQuality quality, int count = 1) 
            : base(data, level, quality, count) { }
    }
}
