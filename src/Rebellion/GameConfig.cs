/*
 * Holds game-wide settings as static members of one class: a platform identifier, a version
 * string, a debug flag, seven encoded strings, twelve integer values and two name suffixes.
 */
namespace Rebellion
{
    public static class GameConfig
    {
        /// <summary>
        /// Platform is a const, so its value is copied into callers at compile time; every other
        /// member is a mutable static field that code can reassign at runtime.
        /// </summary>
        public const string Platform = "taptap";
        public static string Version = "1.9";
        public static bool DebugMode = false;
        public static string EncodedValue1 = "YCZOk+O9ukA=";
        public static string EncodedValue2 = "3aohfYku8vg=";
        public static string EncodedValue3 = "SG/wzGhkpiw=";
        public static string EncodedValue4 = "v17HXrxGgmM=";
        public static string EncodedValue5 = "68EdH4C/I1k=";
        public static string EncodedValue6 = "5HmkmmCc77A=";
        public static string EncodedValue7 = "r7HrSSBEkZI";

        public static int ConfigInt01 = 4;
        public static int ConfigInt02 = 10;
        public static int ConfigInt03 = 5;
        public static int ConfigInt04 = 5;
        public static int ConfigInt05 = 5;
        public static int ConfigInt06 = 5;
        public static int ConfigInt07 = 4;
        public static int ConfigInt08 = 3;
        public static int ConfigInt09 = 3;

        public static string DescriptionSuffix = "_description";
        public static string NameSuffix = "_name";
        public static int ConfigInt10 = 11000;
        public static int ConfigInt11 = 2;
        public static int ConfigInt12 = 16;
    }
}
