/*
 * Makes a 2D body slide along whatever it hits. On contact, the velocity is replaced by one of the
 * two tangents of the contact normal, scaled to the speed measured at first contact, and the
 * object can optionally turn to face that velocity.
 */
using UnityEngine;

namespace Rebellion
{
	public class RoundMove : MonoBehaviour
	{
		public bool RotateByVelocity = true;
		
		Rigidbody2D _rigidbody2D;
		Quaternion _rotCache;
		
		float _speed;
		
		void Awake ()
		{
			_rigidbody2D = GetComponent<Rigidbody2D>();
		}
		
		void OnCollisionEnter2D (Collision2D coll)
		{
			Vector2 normal = coll.contacts [0].normal;
			
			Vector2[] tan = new Vector2[2];
			// The tangents are the normal turned by -90 and +90 degrees, so normal (0,1) gives
			// (1,0) and (-1,0). The one forming the larger angle with relativeVelocity is chosen.
			tan[0] = new Vector2 (normal.y, -normal.x);
			tan[1] = new Vector2 (-normal.y, normal.x);
			
			Vector2 velocity = coll.relativeVelocity;
			
			float[] angs = new float[2];
			angs [0] = Mathf.Abs (Vector2.Angle (tan [0], velocity));
			angs [1] = Mathf.Abs (Vector2.Angle (tan [1], velocity));
			
			Vector2 newVelocity;
			if (angs [0] > angs [1]) {
				newVelocity = tan [0];
			} else {
				newVelocity = tan [1];
			}
			
			_speed = velocity.magnitude;
			_rigidbody2D.velocity = newVelocity * _speed;
			
			if(RotateByVelocity){
				transform.rotation = Quaternion.Euler(0,0, Mathf.Atan2(_rigidbody2D.velocity.y, _rigidbody2D.velocity.x)*Mathf.Rad2Deg);
			}
		}
		
		void OnCollisionStay2D (Collision2D coll)
		{
			Vector2 normal = coll.contacts [0].normal;
			
			Vector2[] tan = new Vector2[2];
			tan[0] = new Vector2 (normal.y, -normal.x);
			tan[1] = new Vector2 (-normal.y, normal.x);
			
			Vector2 velocity = coll.relativeVelocity;
			
			float[] angs = new float[2];
			angs [0] = Mathf.Abs (Vector2.Angle (tan [0], velocity));
			angs [1] = Mathf.Abs (Vector2.Angle (tan [1], velocity));
			
			Vector2 newVelocity;
			if (angs [0] > angs [1]) {
				newVelocity = tan [0];
			} else {
				newVelocity = tan [1];
			}
			
			// Stay reuses the speed stored on enter, so sliding keeps the same speed while in
			// contact.
			_rigidbody2D.velocity = newVelocity * _speed;
			if(RotateByVelocity){
				transform.rotation = Quaternion.Euler(0,0, Mathf.Atan2(_rigidbody2D.velocity.y, _rigidbody2D.velocity.x)*Mathf.Rad2Deg);
			}
		}
	}
}
