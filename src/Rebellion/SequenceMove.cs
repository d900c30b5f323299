/*
 * Chains several moves, each running for its Duration before the next takes over. FixedUpdate
 * counts time and, on each switch, exits every other move, enters the new one and hands it the
 * previous move's direction and speed so motion continues. The last move in Moves runs with no
 * time limit. The Calc methods forecast life, range and speeds by walking the steps from the
 * current index, charging each its Duration and giving any remainder to the last step.
 */
using UnityEngine;

namespace Rebellion
{
	public sealed class SequenceMove : BaseMove
	{
		public Move_Duration[] Moves;
		
		float _acc;
		int _index;
		int _startIndex;
		
		void FixedUpdate ()
		{
			if (!_running) {
				return;
			}
			
			if (_index >= Moves.Length - 1) {
				return;
			}
			
			Move_Duration move = Moves [_index];
			if (_acc > move.Duration) {
				_acc = 0;
				_index++;
				
				for (int i = 0; i < Moves.Length; i++) {
					if (i != _index) {
						Moves [i].Move.OnExit ();
					}
				}
				
				BaseMove move2 = Moves [_index].Move;
				move2.OnEnter ();
				move2.Move (move.Move.GetDirect ().normalized, move.Move.GetSpeed ());
			}else{
				_acc += Time.fixedDeltaTime;
			}
		}
		
		public override void Stop ()
		{
		    base.Stop ();
			
			_acc = 0;
			_index = 0;
		}

		public override void Move (Vector3 dir, float speed)
		{
			dir.Normalize (); // 方向向量规范化，防止速度不匹配
			
			base.Move (dir, speed);
			
			// _startIndex records where this run began, so CalcStartSpeed knows how far back to
			// walk.
			_startIndex = _index;
			
			for (int i = 0; i < Moves.Length; i++) {
				if (i != _index) {
					Moves [i].Move.OnExit ();
				}
			}
			
			BaseMove move = Moves [_index].Move;
			move.OnEnter ();
			move.Move (dir, speed);
		}

		public override Vector3 GetVelocity ()
		{
			// Velocity, Reflect, direction and speed all delegate to whichever move is active.
			return Moves [_index].Move.GetVelocity ();
		}

		public override bool Reflect (Vector3 surface)
		{
			return Moves [_index].Move.Reflect (surface);
		}

		public override float CalcLifeTime (float startSpeed, float range)
		{
			float surplus = range;
			float elapsed = 0;
			
			float speed = startSpeed;
			// Example at constant speed 2, range 10 and 3-second steps: the first step would need
			// 5 seconds, so it uses 3 seconds and 6 units. The second step needs 2 seconds for the
			// remaining 4 units, giving 5 seconds in all.
			for (int i = _index; i < Moves.Length; i++) {
				float t = Moves [i].Move.CalcLifeTime (speed, surplus);
				if (t > Moves [i].Duration) {
					surplus -= Moves [i].Move.CalcMoveRange (speed, Moves [i].Duration);
					elapsed += Moves [i].Duration;
					speed = Moves [i].Move.CalcEndSpeed (speed, Moves [i].Duration);
				} else {
					surplus = 0;
					elapsed += t;
					break;
				}
			}
			
			if (surplus > 0) {
				elapsed += Moves [Moves.Length - 1].Move.CalcLifeTime (speed, surplus);
			}
			
			return elapsed;
		}
		
		public override float CalcMoveRange (float startSpeed, float dur)
		{
			float range = 0;
			float surplus = dur;
			
			float speed = startSpeed;
			for (int i = _index; i < Moves.Length; i++) {
				if (surplus > Moves [i].Duration) {
					range += Moves [i].Move.CalcMoveRange (speed, Moves [i].Duration);
					surplus -= Moves [i].Duration;
					speed = Moves [i].Move.CalcEndSpeed (speed, Moves [i].Duration);
				} else {
					range += Moves [i].Move.CalcMoveRange (speed, surplus);
					surplus = 0;
				}
			}
			
			if (surplus > 0) {
				range += Moves [Moves.Length - 1].Move.CalcMoveRange (speed, surplus);
			}
			
			return range;
		}
		
		/// <summary>
		/// This is the same walk as CalcMoveRange, but it returns the speed reached after dur
		/// instead of the distance.
		/// </summary>
		public override float CalcEndSpeed (float startSpeed, float dur)
		{
			float range = 0;
			float surplus = dur;
			
			float speed = startSpeed;
			for (int i = _index; i < Moves.Length; i++) {
				if (surplus > Moves [i].Duration) {
					range += Moves [i].Move.CalcMoveRange (speed, Moves [i].Duration);
					surplus -= Moves [i].Duration;
					speed = Moves [i].Move.CalcEndSpeed (speed, Moves [i].Duration);
				} else {
					range += Moves [i].Move.CalcMoveRange (speed, surplus);
					speed = Moves [i].Move.CalcEndSpeed (speed, surplus);
					surplus = 0;
				}
			}
			
			if (surplus > 0) {
				speed = Moves [Moves.Length - 1].Move.CalcEndSpeed (speed, surplus);
			}
			
			return speed;
		}

		public override float CalcStartSpeed (float startSpeed, float dur)
		{
			float surplus = dur;
			
			float speed = startSpeed;
			// Walks backwards from the current move to the one the run started at, undoing each
			// move's elapsed time until dur is used up.
			for (int i = _index; i >= _startIndex; i--) {
				if (surplus <= 0) {
					break;
				}
				
				if (Moves [i].Move.GetElapsedTime () < surplus) {
					speed = Moves [i].Move.CalcStartSpeed (speed, Moves [i].Move.GetElapsedTime ());
					surplus -= Moves [i].Move.GetElapsedTime ();
				} else {
					speed = Moves [i].Move.CalcStartSpeed (speed, surplus);
					break;
				}
			}
			
			return speed;
		}

		public override Vector3 GetDirect ()
		{
			return Moves [_index].Move.GetDirect ();
		}
		
		public override float GetSpeed ()
		{
			return Moves [_index].Move.GetSpeed ();
		}
	}
}
