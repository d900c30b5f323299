/*
 * Subclasses BulletExplosionCmp without adding or overriding anything, so it keeps all of the base
 * behavior.
 */
namespace Rebellion
{
    public class BulletAttachExplosionCmp : BulletExplosionCmp
    {
    }
}
