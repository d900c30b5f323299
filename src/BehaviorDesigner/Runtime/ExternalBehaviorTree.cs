/*
 * A serializable ExternalBehavior subtype with no members, giving external trees a concrete class.
 */
namespace BehaviorDesigner.Runtime
{
    [System.Serializable]
    public class ExternalBehaviorTree : ExternalBehavior
    {
    }
}
