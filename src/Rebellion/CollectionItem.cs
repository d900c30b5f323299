/*
 * Holds one collection entry: its key, its lock, selection and reward flags, and an untyped Data
 * payload that callers cast to their own type.
 */
using System;

namespace Rebellion
{
    [Serializable]
    public class CollectionItem<T>
    {
        public T Key { get; set; }
        public bool Unlocked { get; set; }
        public string Texture { get; set; }
        public bool Selected { get; set; }

        public object Data { get; set; }
        
        public bool IsAward { get; set; }

        public CollectionItem(T key, bool unlocked, bool selected, object data, string texture, string backDependency,
            bool isAward = false)
        {
            Key = key;
            Unlocked = unlocked;
            Selected = selected;
            Data = data;
            // The texture path is built from the key alone; for example, key 7 gives
            // "creep_icon/7".
            Texture = "creep_icon/" + key.ToString();
            IsAward = isAward;
        }

        /// <summary>
        /// Returns texture when it is not null. Otherwise it builds a name from backDependency with
        /// "_icon" placed between two parts split near the first slash. A null backDependency, or
        /// one without a slash, makes this throw.
        /// </summary>
        private string ResolveTexturePath(string texture, string backDependency)
        {
            if (texture != null)
            {
                return texture;
            }

            
            int index = backDependency.IndexOf("/");
            string fileName = backDependency.Substring(0, index - 1);
            string fileEx = backDependency.Remove(0, index - 1);
            
            return fileName + "_icon" + fileEx;
        }
    }
}
