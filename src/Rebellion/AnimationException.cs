/*
 * Exception that records an animation name and appends it to the base message as "<base message>.
 * animation :<name>".
 */
using System;

namespace Rebellion
{
	public class AnimationException : Exception
	{
		/// <summary>
		/// アニメーションのバグハンドリング
		/// </summary>
		/// <param name="animation_name">アニメーション名</param>
		public AnimationException(string animation_name)
		{
			animationName = animation_name;
		}

		public string animationName;

		public override string Message
        {
            get
            {
				return string.Format("{0}. animation :{1}", base.Message, animationName);
			}
        }
	}

}
