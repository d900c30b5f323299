/*
 * Plain holder pairing an Id with a count and an enabled flag.
 */
namespace Rebellion
{
    public class DataRecord
    {

        public int Id;
        public int Count;
        public bool IsEnabled;
    }
}
