// Stand-in for UnityEngine.WWWForm: the fields of a posted form, handed to the UnityWebRequest stand-in.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        public void AddField(string fieldName, string value)
        {
            Fields[fieldName] = value;
        }

        public void AddField(string fieldName, int i)
        {
            Fields[fieldName] = i.ToString();
        }

        /// <summary>
        /// The bytes travel as UTF-8 text, which is all the server stand-in reads.
        /// </summary>
        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            Fields[fieldName] = contents == null ? "" : Encoding.UTF8.GetString(contents);
        }

    }
}
