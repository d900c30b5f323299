/*
 * Chooses idle, move and attack animations by eight-way direction for a Spine skeleton. Rotate
 * snaps a direction to the nearest of eight unit vectors and stores its 1-based index. It then
 * restarts the current track-0 animation under the directional name when that name is defined,
 * keeping its loop flag. PlayAnimation appends the stored index to those three base names when a
 * matching definition exists, and otherwise falls back to the plain name. Flip always returns
 * false.
 */
using Spine;
using Spine.Unity;
using System.Text.RegularExpressions;
using UnityEngine;
namespace Rebellion
{
    public class EightDirectsAnimationController :
    AnimationController
    {
        //8个方向
        static Vector2[] sDirArray = {
        new Vector2(0, -1),
        new Vector2(-1, -1).normalized,
        new Vector2(-1, 0),
        new Vector2(-1, 1).normalized,
        new Vector2(0, 1),
        new Vector2(1, 1).normalized,
        new Vector2(1, 0),
        new Vector2(1, -1).normalized
    };
        /// <summary>
        /// The index is stored 1-based to match the animation name suffixes, and starts at 1, the
        /// downward direction.
        /// </summary>
        int mDirIndex = 1;

        public override void Rotate(Vector2 dir)
        {
            // While shaking, the direction is neither stored nor applied.
            if (isShaking)
                return;
            var index = _GetIndex(dir);
            if (mDirIndex == index)
                return;

            mDirIndex = index;

            var trackEntry = skeletonAnimation.state.GetCurrent(0);
            if (trackEntry == null)
                return;
            // Every digit is removed, so move3 becomes move before the new suffix is added; any
            // other name also loses its digits and is restarted under that stripped name.
            var name = Regex.Replace(trackEntry.Animation.Name, @"\d", "");
            var finalName = name;
            switch (name)
            {
                case "idle":
                    finalName += mDirIndex;
                    break;
                case "move":
                    finalName += mDirIndex;
                    break;
                case "attack":
                    finalName += mDirIndex;
                    break;
            }
            AnimationDef def;
            if (animationDefs.TryGetValue(finalName, out def))
            {
                skeletonAnimation.state.SetAnimation(0, finalName, trackEntry.Loop);
            }
            else
            {
                skeletonAnimation.state.SetAnimation(0, name, trackEntry.Loop);
            }
        }

        private int _GetIndex(Vector2 dir)
        {
            var index = 0;
            // Vector2.Angle is unsigned, so the nearest vector wins, and on a tie the lower index
            // stays. For example, (1,0.1) is about 6 degrees from right, giving index 6 and suffix
            // 7.
            var minAngle = Vector2.Angle(dir, sDirArray[index]);

            for (int i = 1; i < 8; i++)
            {
                var angle = Vector2.Angle(dir, sDirArray[i]);
                if (angle < minAngle)
                {
                    index = i;
                    minAngle = angle;
                }
            }
            return index + 1;
        }


        public override Spine.TrackEntry PlayAnimation(string name, bool bLoop, float speed = 1)
        {
            var finalName = name;
            switch (name)
            {
                case "idle":
                    finalName += mDirIndex;
                    break;
                case "move":
                    finalName += mDirIndex;
                    break;
                case "attack":
                    finalName += mDirIndex;
                    break;
            }

            AnimationDef def;
            // The directional name is used only when animationDefs contains it; otherwise the
            // plain name plays.
            if (animationDefs.TryGetValue(finalName, out def))
            {
                return base.PlayAnimation(finalName, bLoop, speed);
            }
            else
            {
                return base.PlayAnimation(name, bLoop, speed);
            }
        }

        public override bool Flip(Vector2 dir)
        {
            return false;
        }
    }
}
