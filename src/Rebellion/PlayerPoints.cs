/*
 * Holds one player's point balance as a plain SQLite4Unity3d row. ProgressStore reads it by
 * scanning the table for the current OwnerId and writes it by inserting a newly built object.
 */
using SQLite4Unity3d;

namespace Rebellion
{

    /// <summary>
    /// 用户当前的绿币数量  数据库存储对象
    /// </summary>
    public class PlayerPoints
    {

        private int ownerId;
        private int points;
        


        /// <summary>
        /// 用户Id
        /// </summary>
        public int OwnerId
        {
            get { return ownerId; }
            set { ownerId = value; }
        }

        /// <summary>
        ///当前用户的绿币数量
        /// </summary>
        public int Points
        {
            get { return points; }
            set { points = value; }
        }
        
    }
}
