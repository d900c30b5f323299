/*
 * A state that only sets its id to UnitState.Any.
 */
namespace Rebellion
{
    public class AnyState : State
    {
        public AnyState()
        {
            stateId = UnitState.Any;
        }

        
    }
}
