/*
 * Plain mutable record of one creep's id, discovery flag and two kill counters.
 */
namespace Rebellion
{
    public class CreepRecord
    {
        private int _id;
        private bool _isDiscovered;
        private int _playerKills;
        private int _creepKills;

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public bool IsDiscovered
        {
            get => _isDiscovered;
            set => _isDiscovered = value;
        }

        public int PlayerKills
        {
            get => _playerKills;
            set => _playerKills = value;
        }

        public int CreepKills
        {
            get => _creepKills;
            set => _creepKills = value;
        }

        public CreepRecord(int Id, bool IsDiscovered, int PlayerKills, int CreepKills)
        {
            this.Id = Id;
            this.IsDiscovered = IsDiscovered;
            this.PlayerKills = PlayerKills;
            this.CreepKills = CreepKills;
        }

        /// <summary>
        /// Adds with no bounds check. A negative value lowers the count, and a sum past
        /// int.MaxValue wraps to a negative number in the default unchecked context.
        /// </summary>
        public void AddPlayerKills(int value)
        {
            PlayerKills += value;
        }

        public void AddCreepKills(int value)
        {
            CreepKills += value;
        }
    }
}
