/*
 * Holds shared Unity tag names as static string fields; as they are not readonly, any code can
 * reassign them at runtime.
 */
namespace Rebellion
{
    public static class Tags
    {
        public static string BoundaryTag = "Boundary";
        public static string BulletTag = "Bullet";
        public static string UnitTag = "Unit";
        public static string ObjectTag = "Object";
        public static string SwordTag = "Sword";
        public static string AuraTag = "Aura";
        public static string OilTag = "Oil";
    }
}
