/*
 * Moves an object along a polyline built from turn-and-distance steps, using a DOTween sequence
 * that follows the points at constant speed and then runs straight past the last point for
 * ExtraDuration. CalcPath turns the steps into world points, MoveByPath starts the tween, and the
 * waypoint callback updates heading, rotation and _pointIndex at each corner. The tween is keyed
 * by the instance ID, so a new move kills the old one. Reflect and OnDead clear _pathArr, forcing
 * a rebuild from Path.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion
{
	public class PathMove : BaseMove
	{		
		public float ExtraDuration = 300;
		
		[Serializable]
		public enum DirectionMode
		{
			Local,
			World
		}
		
		[Serializable]
		public enum DistanceMode
		{
			Tile,
			Metre
		}
		
		[Serializable]
		public struct PathDef
		{
			public float Direct;
			public float Distance;
		}
		
		public DirectionMode Mode;
		public DistanceMode DMode;
		public bool flipxWhenLeft;
		public List<PathDef> Path;
		
		LifeTimeCmp lifeCmp;
		
		Vector3[] _pathArr;
		/// <summary>
		/// Index of the next waypoint not yet reached, or -1 when Path is empty; MoveByPath uses it
		/// to drop points already passed.
		/// </summary>
		int _pointIndex;
		
		float _speed;
		Vector3 _dirct;
		
		protected override void Awake ()
		{
			base.Awake ();
			lifeCmp = GetComponent<LifeTimeCmp>();
			ResetPathIndex();
		}
		
		public void ResetPathIndex()
		{
			if(Path == null || Path.Count == 0){
				_pointIndex = -1;
			}else{
				_pointIndex = 0;
			}
		}
		
		void OnDrawGizmosSelected()
		{
			if(Path == null || Path.Count == 0){
				return;
			}
			
			Gizmos.color = Color.green;
			
			Vector3[] path;
			CalcPath(transform.right, transform.position, Path, Mode, DMode, out path);
			
			Gizmos.DrawLine (transform.position, path[0]);
			
			for(int i=1;i<path.Length;i++){
				Gizmos.DrawLine(path[i-1], path[i]);
			}
			
			Vector3 dirct;
            if (Path.Count == 1){
				dirct = (transform.position - path[0]).normalized;
			}else{
				dirct = (path[path.Length-2] - path[path.Length-1]).normalized;
			}
			
			Vector3 dirt1 = Quaternion.Euler(0,0,-15) * dirct;
			Vector3 dirt2 = Quaternion.Euler(0,0,15) * dirct;
			
			Gizmos.DrawLine (path[path.Length-1], path[path.Length-1]+dirt1*0.68f);
			Gizmos.DrawLine (path[path.Length-1], path[path.Length-1]+dirt2*0.68f);
		}
		
		public override void Move (Vector3 direct, float speed)
		{
			MoveByPath (direct, speed);
			base.Move (direct, speed);
		}
		
		Vector3 MoveByPath (Vector3 direct, float speed)
		{
			DOTween.Kill (GetInstanceID ());
			
			// The path is built on first use; later calls trim the waypoints already passed. With
			// 5 points and _pointIndex 2, the new array holds old points 2 to 4, so the move
			// resumes toward the unreached corner. Path needs at least one entry, because
			// _pathArr[0] is read.
			if (_pathArr == null) {
				CalcPath (direct * speed, transform.position, Path, Mode, DMode, out _pathArr);
			} else {
				if (_pointIndex > 0) {
					Vector3[] temp = new Vector3[_pathArr.Length - _pointIndex];
					Array.Copy (_pathArr, _pointIndex, temp, 0, temp.Length);
					_pathArr = temp;
				}
			}
			
			_pointIndex = 0;
			_speed = speed;
			_dirct = direct;
			
			// Duration is length over speed, so a 6-unit path at speed 3 takes 2 seconds and the
			// pace stays constant.
			float duration = CalcPathLength (transform.position, _pathArr) / _speed;
			
			Sequence sequence = DOTween.Sequence();
            sequence.SetId(GetInstanceID());
			
			var tweener1 = transform.DOPath (_pathArr, duration, PathType.Linear, PathMode.TopDown2D, 10).SetEase (Ease.Linear);
			tweener1.onWaypointChange += WaypointChange;
			
			sequence.Append (tweener1);
			
			// The tail continues along the final segment, or along the start-to-first-point line
			// when there is a single point, covering _speed × ExtraDuration units over
			// ExtraDuration.
			Vector3 dirct = _pathArr.Length > 1
				? (_pathArr[_pathArr.Length - 1] - _pathArr[_pathArr.Length - 2]).normalized
				: (_pathArr[0] - transform.position).normalized;
			Vector3 vec = _pathArr[_pathArr.Length - 1] + dirct * _speed * ExtraDuration;
			
			var tweener2 = transform.DOMove (vec, ExtraDuration, false).SetEase (Ease.Linear);
			sequence.Append (tweener2);
			
			Vector3 result = (_pathArr [0] - transform.position).normalized * _speed;
			SetRotation (result);
			
			return result;
		}

		void SetRotation (Vector3 velocity)
		{
			if (SetRotationAtStartMove) {
				transform.rotation = Quaternion.Euler (0, 0, Mathf.Atan2 (velocity.y, velocity.x) * Mathf.Rad2Deg);
			} else {
				transform.rotation = Quaternion.identity;
			}
			
			// For leftward motion the object is turned 180 degrees about Y and its Z angle is
			// negated, mirroring it while keeping the heading.
			if (flipxWhenLeft) {
				float eulerY = 0;
				int scaleY = 1;
				
				if (velocity.x < 0) {
					eulerY = 180;
					scaleY = -1;
				}
				
				float rotZ = transform.rotation.eulerAngles.z;
				transform.rotation = Quaternion.Euler (0, eulerY, scaleY * rotZ);
			}
		}

		public void SetPathDirect (List<Vector3> pathArr)
		{
			_pathArr = pathArr.ToArray ();
		}
		
		/// <summary>
		/// Called by the path tween when a waypoint changes. Indices 0 and Length are ignored;
		/// otherwise _pointIndex advances and the heading is re-aimed at _pathArr[point].
		/// </summary>
		void WaypointChange (int point)
		{
			if (point == 0 || point == _pathArr.Length) {
				return;
			}
			
			_pointIndex = point;
			
			Vector3 dirct = _pathArr [_pointIndex] - transform.position;
			_dirct = dirct.normalized;
			
			SetRotation (_dirct);
			
			_bulletCmp.AdjustShadowPosition (_bulletCmp.ShadowHeight);
		}
		
		/// <summary>
		/// Local mode turns each step relative to the previous heading, starting from dv's
		/// direction. World mode takes the vector GeometryUtils.DegreeToVector2 returns for the
		/// angle. Tile distances are multiplied by 0.68, so 2 tiles moves 1.36 units.
		/// </summary>
		public static void CalcPath (Vector3 dv, Vector3 startPos, List<PathDef> pathArr, DirectionMode dmode, DistanceMode ddmode, out Vector3[] path)
		{
			path = new Vector3 [ pathArr.Count ];
			
			Vector3 lastDirct = dv.normalized;
			Vector3 lastPos = startPos;
			
			for (int i = 0; i < pathArr.Count; i++) {
				var p = pathArr [i];
				
				switch (dmode) {
				case PathMove.DirectionMode.Local:
					lastDirct = Quaternion.Euler (0f, 0f, p.Direct) * lastDirct;
					break;
				case PathMove.DirectionMode.World:
					lastDirct = (Vector3)GeometryUtils.DegreeToVector2 (p.Direct);
					break;
				}
				
				float m;
				if (ddmode == DistanceMode.Tile) {
					m = p.Distance * 0.68f;
				} else {
					m = p.Distance;
				}
				lastPos = lastPos + lastDirct * m;
				path[i] = lastPos;
			}
		}

		public override Vector3 GetVelocity ()
		{
			return _dirct * _speed;
		}

		/// <summary>
		/// The move only reflects when the velocity and the surface vector are more than 90 degrees
		/// apart. The path is then rebuilt from Path, starting in the reflected direction.
		/// </summary>
		public override bool Reflect (Vector3 surface)
		{
			Vector3 velocity = GetVelocity ();
			float ang = Vector3.Angle (velocity, surface);
			if (ang > 90) {
				velocity = Vector3.Reflect (velocity, surface);
				
				_pathArr = null;
				MoveByPath (velocity.normalized, velocity.magnitude);
				_bulletCmp.AdjustShadowPosition (_bulletCmp.ShadowHeight);
				
				return true;
			} else {
				return false;
			}
		}
		
		public static float CalcPathLength (Vector3 start, Vector3 [] path)
		{
			float lenth = (path[0] - start).magnitude;
			for (int i = 1; i < path.Length; i++) {
				lenth += (path[i] - path[i - 1]).magnitude;
			}
			
			return lenth;
		}
		
		public override void OnDead (Unit2 self, Unit2 other)
		{
			base.OnDead (self, other);
			
			DOTween.Kill (GetInstanceID ());
			ResetPathIndex ();
			
			_pathArr = null;
		}

		/// <summary>
		/// Speed is constant here, so life is range over speed.
		/// </summary>
		public override float CalcLifeTime (float startSpeed, float range)
		{
			return range / startSpeed;
		}
		
		public override float CalcMoveRange (float startSpeed, float duration)
		{
			return startSpeed*duration;
		}
		
		public override float CalcEndSpeed (float startSpeed, float duration)
		{
			return startSpeed;
		}

		public override float CalcStartSpeed (float startSpeed, float duration)
		{
			return startSpeed;
		}

		public override Vector3 GetDirect ()
		{
			return _dirct;
		}
		
		public override float GetSpeed ()
		{
			return _speed;
		}
	}
}
