// Stands in for KVLib's KVParser: reads Valve KeyValues (KV1) text through the ValveKeyValue package.
using KVLib.Storage;

namespace KVLib
{
    public static class KVParser
    {
        /// <summary>The KV1 text format.</summary>
        public static readonly KV1Reader KV1 = new KV1Reader();
    }
}
