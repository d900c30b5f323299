/*
 * A saved weapon row: ID, Phase and PhaseIndex are integer columns and the ability ids are kept as
 * a JSON string column, while the string array and every alias are excluded with Ignore.
 * DataBundle calls ProgressJson after loading to fill the array from the JSON, and RevertJson
 * before inserting to write the array back.
 */
using LitJson;
using SQLite4Unity3d;

namespace Rebellion
{
    public class TagRecord
    {
        private int iv_ID;
        private string[] iv_AIPersonArray;
        private string iv_AIPersonJson;
        private int iv_Phase;
        private int iv_PhaseIndex;
        public int ID { get => iv_ID; set => iv_ID = value; }
        [Ignore]
        public string[] AIPersonArray { get => iv_AIPersonArray; set => iv_AIPersonArray = value; }
        /// <summary>
        /// Level, WeaponLevel and Phase all use one field, so setting WeaponLevel to 4 makes the
        /// stored Phase 4.
        /// </summary>
        public int Phase { get => iv_Phase; set => iv_Phase = value; }
        public int PhaseIndex { get => iv_PhaseIndex; set => iv_PhaseIndex = value; }
        public string AIPersonJson { get => iv_AIPersonJson; set => iv_AIPersonJson = value; }
        // The names under which a saved weapon is read and written: its id, ability ids, level
        // and quality.
        [Ignore]
        public int Id { get => iv_ID; set => iv_ID = value; }
        [Ignore]
        public int WeaponId { get => iv_ID; set => iv_ID = value; }
        [Ignore]
        public string[] Abilities { get => iv_AIPersonArray; set => iv_AIPersonArray = value; }
        [Ignore]
        public string[] AbilityIds { get => iv_AIPersonArray; set => iv_AIPersonArray = value; }
        [Ignore]
        public int Level { get => iv_Phase; set => iv_Phase = value; }
        [Ignore]
        public int WeaponLevel { get => iv_Phase; set => iv_Phase = value; }
        [Ignore]
        public int Quality { get => iv_PhaseIndex; set => iv_PhaseIndex = value; }
        [Ignore]
        public int WeaponQuality { get => iv_PhaseIndex; set => iv_PhaseIndex = value; }

        /// <summary>
        /// Only a non-null JSON string replaces the array; otherwise the array keeps whatever it
        /// held.
        /// </summary>
        public void ProgressJson()
        {
            if (AIPersonJson != null)
            {
                AIPersonArray = JsonMapper.ToObject<string[]>(AIPersonJson);
            }
        }

        /// <summary>
        /// Serializes the current ability ids, so changes made through Abilities or AbilityIds
        /// reach the database only after this call.
        /// </summary>
        public void RevertJson()
        {
            if (AIPersonArray != null)
            {
                AIPersonJson = JsonMapper.ToJson(AIPersonArray);
            }
        }
    }
}
