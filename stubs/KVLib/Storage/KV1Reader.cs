// Stands in for KVLib's KV1 reader: parses KV1 text with ValveKeyValue and stores it as a KeyValue tree.
using System.IO;
using System.Text;
using ValveKeyValue;

namespace KVLib.Storage
{
    public class KV1Reader
    {
        /// <summary>
        /// Parses the text and returns its root node. Repeated keys and their order are kept;
        /// malformed text throws.
        /// </summary>
        public KeyValue Parse(string text)
        {
            KVSerializer serializer = KVSerializer.Create(KVSerializationFormat.KeyValues1Text);
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                KVObject root = serializer.Deserialize(stream, new KVSerializerOptions { HasEscapeSequences = true });
                return Convert(root);
            }
        }

        private static KeyValue Convert(KVObject node)
        {
            var result = new KeyValue(node.Name);
            if (node.Value.ValueType != KVValueType.Collection)
                result.Set(node.Value.ToString(null));
            else
                foreach (KVObject child in node.Children)
                    result.AddChild(Convert(child));
            return result;
        }
    }
}
