/*
 * Resolves the project's named physics layers to their indices once, when the static class is
 * first used. Other code can then compare or set layers without looking the names up again.
 */
using UnityEngine;

namespace Rebellion
{
    public static class GameLayers
    {
        /// <summary>
        /// LayerMask.NameToLayer returns -1 for a name that is not defined in the project's layer
        /// settings, so a renamed or removed layer appears here as -1 rather than as an error.
        /// </summary>
        public static int DefaultLayer = LayerMask.NameToLayer("Default");
        public static int UnitLayer = LayerMask.NameToLayer("Unit");
        public static int NoUnitCollisionLayer = LayerMask.NameToLayer("NoUnitCollision");
        public static int KinematicLayer = LayerMask.NameToLayer("Kinematic");
        public static int BodyLayer = LayerMask.NameToLayer("Body");
        public static int ObjectLayer = LayerMask.NameToLayer("Object");
        public static int BulletLayer = LayerMask.NameToLayer("Bullet");
        public static int AuraLayer = LayerMask.NameToLayer("Aura");
        public static int DestructibleLayer = LayerMask.NameToLayer("Destructible");
        public static int BulletObjectLayer = LayerMask.NameToLayer("BulletObject");
        public static int UILayer = LayerMask.NameToLayer("UI");
        public static int PickupLayer = LayerMask.NameToLayer("Pickup");
    }
}
