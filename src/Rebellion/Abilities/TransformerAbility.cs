/*
 * Declares a class that has no members and no behavior.
 */
namespace Rebellion.Abilities
{
    public class TransformerAbility
    {
    }
}
