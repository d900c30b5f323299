/*
 * Keeps a turret's AI brain disabled after Init until ActiveTurret, in the unit's birth room,
 * plays the born animation; RejectBool then re-enables the brain whether or not the animation
 * completed.
 */
namespace Rebellion
{
    public class TurretCmp : UnitComponent, IInitializable
    {
        public void Init(Unit2 unit)
        {
            var component = GetComponent<AiBrain>();

            if (component != null)
            {
                component.enabled = false;
            }
        }

        public void ActiveTurret()
        {
            if (MapSystem.Instance2.Maps.CurrentRoomIndex == controller.Data.GetController().BornMapIndex)
            {
                GetComponent<ModelSpineCmp>().PlayAnimation("born", false, true).AndThen(RejectBool);
            }
        }


        void RejectBool(bool completed)
        {
            var component = GetComponent<AiBrain>();

            if (component != null)
            {
                component.enabled = true;
            }
        }
    }
}
