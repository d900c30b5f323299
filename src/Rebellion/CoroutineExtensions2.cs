/*
 * Moves a MonoBehaviour's transform along a path built from per-step position functions, using a
 * coroutine that runs for a set time. Each PositionStep receives the value it returned last time
 * and reports a position through a callback. MoveWithVelocity and CircleAround build such steps
 * and wrap them in a CoroutineHandle. Chain links handles so that one coroutine, the head's,
 * drives them all: each reported position becomes the starting value of the next handle's step, so
 * the motions stack and only the last handle writes the transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public static class CoroutineExtensions2
    {
        public delegate void PositionCallback(Vector3 position);
        public delegate Vector3 PositionStep(PositionCallback callback, Vector3 start);

        private static IEnumerator MoveOverTime(this CoroutineHandle handle, Vector3 start, float duration,
            PositionStep step, PositionCallback callback, Action onComplete = null)
        {
            var elapsed = 0f;
            var position = start;
            // The first step runs as soon as the coroutine starts, before any wait; after that one
            // step follows each physics tick until the summed time reaches duration, and
            // onComplete runs only if the loop ends rather than being stopped.
            while (elapsed < duration)
            {
                position = step.Invoke(callback, position);

                yield return new WaitForFixedUpdate();
                elapsed += Time.deltaTime;
            }

            if (onComplete != null)
                onComplete();
        }

        public static CoroutineHandle MoveWithVelocity(this MonoBehaviour host, float duration, Vector3 direction, float speed)
        {
            // Only the direction is kept from the vector, so speed alone sets the distance:
            // direction (3,0,0), speed 2 and a 0.02 s step move 0.04 units along x.
            var velocity = direction.normalized;
            var moveStep = new PositionStep((callback, current) =>
            {
                var position = current + velocity * speed * Time.deltaTime;
                callback(position);

                return position;
            });

            return new CoroutineHandle(host, duration, moveStep);
        }
        public static CoroutineHandle CircleAround(this MonoBehaviour host, float duration, float radius, float angularSpeed)
        {
            // The step captures this variable, so the angle keeps growing across restarts of the
            // same handle instead of going back to zero.
            float angle = 0f;
            var moveStep = new PositionStep((callback, current) =>
            {
                var offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
                // current is the centre: the start for the head of a chain, which gets back what
                // this step returns, or the previous handle's position for a chained handle.
                var position = current + offset;
                // angularSpeed is in turns per second: at 0.5 a full circle takes two seconds.
                angle += Time.deltaTime * 2 * Mathf.PI * angularSpeed;
                callback(position);

                return current;
            });

            return new CoroutineHandle(host, duration, moveStep);
        }

        public class CoroutineHandle
        {
            public event Action Finished;
            private CoroutineHandle previous;
            private CoroutineHandle next;

            private readonly MonoBehaviour host;
            private readonly float duration;
            private readonly PositionStep step;

            Coroutine coroutine;

            public CoroutineHandle(MonoBehaviour host, float duration, PositionStep step)
            {
                this.host = host;
                this.duration = duration;
                this.step = step;
            }

            public void MoveTo(Vector3 start)
            {
                if (previous != null)
                {
                    // Walks back to the head, so a chain runs on one coroutine that uses the
                    // head's duration and raises only the head's Finished event.
                    previous.MoveTo(start);
                    return;
                }
                if (coroutine != null)
                    host.StopCoroutine(coroutine);

                coroutine = host.StartCoroutine(MoveOverTime(this, start, duration, step,
                        ApplyPosition, OnCompleted));
            }

            public CoroutineHandle Chain(CoroutineHandle other)
            {
                other.previous = this;
                next = other;

                return other;
            }

            void ApplyPosition(Vector3 position)
            {
                if (next != null)
                {
                    // The next step's return value is dropped here, so a chained step can't carry
                    // state from one tick to the next through its return value.
                    next.step(next.ApplyPosition, position);

                    return;
                }
                host.transform.position = position;
                Debug.Log(position);
                Debug.Log(Time.time);
            }

            void OnCompleted()
            {
                coroutine = null;
                if (Finished != null)
                    Finished();
            }
        }
    }
}
