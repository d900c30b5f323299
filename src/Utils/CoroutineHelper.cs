using System;
using System.Collections;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// A collection of routine methods.
    /// </summary>
    public static class CoroutineHelper
    {
        /// <summary>
        /// Coroutine to run the code only once - at EndOfFrame.
        /// </summary>
        /// <param name="callback">Action to run.</param>
        public static IEnumerator WaitEndOfFrameThen(Action callback)
        {
            yield return new WaitForEndOfFrame();
            callback();
        }

        /// <summary>
        /// Coroutine to run the code after the next frame.
        /// </summary>
        /// <param name="callback">Action to run.</param>
        public static IEnumerator WaitOneFrameThen(Action callback)
        {
            // Yielding 0 resumes in the next frame, after Update.
            yield return 0;
            callback();
        }

        /// <summary>
        /// Coroutine to run the code after waiting for the given time.
        /// </summary>
        /// <param name="seconds">Time to wait.</param>
        /// <param name="callback">Action to run.</param>
        public static IEnumerator WaitSecondsThen(float seconds, Action callback)
        {
            yield return new WaitForSeconds(seconds);
            callback();
        }

        /// <summary>
        /// Coroutine that waits until the given condition returns true or the timeout runs out, then runs the callback.
        /// </summary>
        /// <param name="timeout">Maximum time to wait.</param>
        /// <param name="condition">Condition. If true, stop.</param>
        /// <param name="callback">Action to run at the end.</param>
        public static IEnumerator WaitConditionOrTimeout(float timeout, ConditionCheck condition, Action callback = null)
        {
            // The condition is checked before the first wait, so a condition already true, or a
            // timeout of zero or less, runs the callback in the same frame.
            float elapsed = 0f;

            while (elapsed < timeout && !condition())
            {
                // Wait for the next FixedUpdate
                yield return new WaitForFixedUpdate();
                elapsed += Time.deltaTime;
            }

            // The callback runs on success and on timeout alike, so the caller cannot tell which
            // ended the wait.
            if (callback != null)
                callback();

        }

        /// <summary>
        /// Coroutine that checks the given condition in a given step until it returns true or the timeout runs out, then runs the callback.
        /// </summary>
        /// <param name="timeout">Maximum time to wait.</param>
        /// <param name="condition">Condition. If true, stop.</param>
        /// <param name="interval">Step between two checks.</param>
        /// <param name="callback">Action to run at the end.</param>
        public static IEnumerator PollConditionWithinTimeout(float timeout, ConditionCheck condition, float interval, 
            Action callback = null)
        {
            // This is the total number of checks allowed. For example, a timeout of 1 and an
            // interval of 0.3 give 3 + 1 = 4 checks.
            int countLoops = (int)(timeout / interval) + 1;
            int actLoops = 0;
            // Starting at one interval makes the first check happen at once, before any wait.
            float actTime = interval;

            bool stop = false;

            while (actLoops < countLoops && !stop)
            {
                if (actTime >= interval)
                {
                    // Calculating how much loops can be made in this coroutine step
                    int loopsInStep = (int)(actTime / interval);

                    actLoops += loopsInStep;
                    // Trims the last batch so the total number of checks never goes past
                    // countLoops.
                    if (actLoops > countLoops)
                    {
                        loopsInStep -= actLoops - countLoops;
                    }

                    // Make all the loops in one coroutine call
                    for (int i = 0; i < loopsInStep; i++)
                    {
                        stop = condition();
                        if (stop)
                            break;
                    }


                    // Keeps the leftover fraction of an interval so that timing error does not
                    // build up across steps.
                    actTime -= loopsInStep * interval;

                }

                yield return new WaitForFixedUpdate();
                actTime += Time.fixedDeltaTime;
            }

            if (callback != null)
                callback();
        }

        /// <summary>
        /// Coroutine that waits until the given condition returns true, then runs the callback.
        /// </summary>
        /// <param name="condition">Condition. If true, stop.</param>
        /// <param name="callback">Action to run at the end.</param>
        public static IEnumerator WaitUntilCondition(ConditionCheck condition, Action callback = null)
        {
            while (!condition())
            {
                yield return new WaitForFixedUpdate();
            }
            if (callback != null)
                callback();

        }

        public static IEnumerator WaitUntilConditionEverySeconds(ConditionCheck condition, float seconds, Action callback = null)
        {
            // The condition is checked before each wait, so a condition already true runs the
            // callback at once.
            while (!condition())
            {
                yield return new WaitForSeconds(seconds);
            }
            if (callback != null)
                callback();

        }

        public static IEnumerator RepeatActionEverySeconds(int count, IndexedAction body, float interval, Action callback = null)
        {
            int index = 0;
            // Body runs at once for index 0. There is also one full interval after the last call
            // before the callback runs. A count of zero or less runs only the callback.
            while (index < count)
            {
                body(index++);
                yield return new WaitForSeconds(interval);
            }
            if (callback != null)
                callback();

        }

        public delegate bool ConditionCheck();
        public delegate void IndexedAction(int index);

    }

}
