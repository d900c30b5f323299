/*
 * Abstract base for boss organs that avoid attacks; it adds no members.
 */
namespace Rebellion
{
	public abstract class AvoidAttackBossOrganController : AbstractBossOrganController
	{
	}
}
