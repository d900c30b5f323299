/*
 * Keeps the unit idle by sending a stand event with default animation data to its StateMachineCmp
 * on every Execute.
 */
using Geometry;
using LitJson;

namespace Rebellion
{
    /// <summary>
    /// 待机
    /// </summary>
    public class IdleAction : AiAction
    {
        public override void Execute(AiAgent info, float deltaTime)
        {
            info.Target.GetSceneComponent<StateMachineCmp>().HandleStandEvent(PlayAnimData.Default);
        }
    }
}
