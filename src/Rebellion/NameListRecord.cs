/*
 * Holds a list of names that SQLite stores as one JSON text column. The string array is left out
 * of the mapping and is filled from that column by ProgressJson after loading and written to it by
 * RevertJson before saving.
 */
using LitJson;
using SQLite4Unity3d;

namespace Rebellion
{
    public class NameListRecord
    {
        private string[] iv_AIPersonArray;
        private string iv_AIPersonJson;
        [Ignore]
        public string[] AIPersonArray { get => iv_AIPersonArray; set => iv_AIPersonArray = value; }
        public string AIPersonJson { get => iv_AIPersonJson; set => iv_AIPersonJson = value; }
        // The tarot names of a hero save, under the name HeroCmp uses.
        [Ignore]
        public string[] Names { get => iv_AIPersonArray; set => iv_AIPersonArray = value; }

        /// <summary>
        /// A null JSON column leaves the array untouched, so names already set are kept.
        /// </summary>
        public void ProgressJson()
        {
            if (AIPersonJson != null)
            {
                AIPersonArray = JsonMapper.ToObject<string[]>(AIPersonJson);
            }
        }

        /// <summary>
        /// An array of "a" and "b" becomes the text ["a","b"]; a null array leaves the stored JSON
        /// as it was.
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
