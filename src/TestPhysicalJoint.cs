/*
 * Applies a custom Gravity to the attached Rigidbody2D on every physics step. It also adds
 * Acceleration as a single force every Interval seconds.
 */
using UnityEngine;
using System.Collections;

public class TestPhysicalJoint : MonoBehaviour
{
    Rigidbody2D body;

    public float Interval = 0.1f;

    public Vector2 Acceleration;

    public Vector2 Gravity;

    // Use this for initialization
    void Start()
    {
        body = GetComponent<Rigidbody2D>();
        StartCoroutine(ApplyForceRoutine());
    }

    void FixedUpdate()
    {
        // Multiplying by mass makes Gravity act as an acceleration, whatever the body's mass.
        body.AddForce(Gravity * body.mass);
    }

    IEnumerator ApplyForceRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(Interval);
            body.AddForce(Acceleration * body.mass);
        }
    }
}
