/*
 * Mutable holder of three integers, each exposed through a plain property over its own backing
 * field.
 */
namespace Rebellion
{
    /// <summary>
    /// 检查数据
    /// </summary>
    public class TripleValue
    {
        #region 数据
        private int _first;
        /// <summary>
        /// 装备的id
        /// </summary>
        public int First
        {
            get { return _first; }
            set { _first = value; }
        }
        private int _second;
        /// <summary>
        /// 强化的等级
        /// </summary>
        public int Second
        {
            get { return _second; }
            set { _second = value; }
        }
        private int _third;
        /// <summary>
        /// 精炼的等级
        /// </summary>
        public int Third
        {
            get { return _third; }
            set { _third = value; }
        }
        #endregion

        public TripleValue(int first, int second, int third)
        {
            // Assigned through the setters, which only store the value, so construction and later
            // assignment behave the same.
            this.First = first;
            this.Second = second;
            this.Third = third;
        }
    }
}
