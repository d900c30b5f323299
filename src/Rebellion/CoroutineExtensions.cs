/*
 * Helper coroutines that wait for a frame boundary, a time span or a condition, then run an
 * optional callback. None of them starts itself: each returns an IEnumerator that the caller must
 * hand to a coroutine runner. The condition-based waits poll on fixed-update steps or fixed time
 * spans.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Rebellion
{
public static class CoroutineExtensions 
{
public static IEnumerator YieldEndOfFrame(this ScriptHost host, System.Action onComplete)
    {
        yield return new WaitForEndOfFrame();
        onComplete();
    }

    public static IEnumerator YieldNextFrame(this ScriptHost host, System.Action onComplete)
    {
        // Yielding 0 suspends for exactly one frame.
        yield return 0;
        onComplete();
    }

    public static IEnumerator YieldDelay(this ScriptHost host, float duration, System.Action onComplete)
    {
        yield return new WaitForSeconds(duration);
        onComplete();
    }

    public static IEnumerator YieldWaitUntilOrTimeout(this ScriptHost host, float timeout, ConditionDelegate condition, System.Action onComplete = null)
    {
        float elapsed = 0f;
        // The condition is checked before the first yield, so if it already holds, onComplete runs
        // during the first step without waiting.
        while (elapsed < timeout && !condition())
        {
            yield return new WaitForFixedUpdate();
            elapsed += Time.deltaTime;
        }

        onComplete?.Invoke();
    }

    public static IEnumerator YieldFixedStepPoll(this ScriptHost host, float duration, ConditionDelegate condition, float interval, System.Action onComplete = null)
    {
        // Example: duration 1 and interval 0.25 give 5 polls, counting one made at the start.
        int totalSteps = (int)(duration / interval) + 1;
        int stepsDone = 0;
        // Starting at interval forces one poll right away.
        float elapsed = interval;
        bool done = false;
        do
        {
            if (elapsed >= interval)
            {
                // Catches up when a fixed step spans several intervals: interval 0.01 with
                // fixedDeltaTime 0.02 gives 2 polls. The total is clamped to totalSteps.
                int steps = (int)(elapsed / interval);
                stepsDone += steps;
                if (stepsDone > totalSteps)
                {
                    steps -= stepsDone - totalSteps;
                }
                for (int i = 0; i < steps; i++)
                {
                    done = condition();
                    if (done)
                    {
                        break;
                    }
                }
                elapsed -= steps * interval;
            }
            yield return new WaitForFixedUpdate();
            elapsed += Time.fixedDeltaTime;
        }
        while (stepsDone < totalSteps && !done);
        onComplete?.Invoke();
    }

    public static IEnumerator YieldWaitUntil(this ScriptHost host, ConditionDelegate condition, System.Action onComplete = null)
    {
        while (!condition())
        {
            yield return new WaitForFixedUpdate();
        }

        onComplete?.Invoke();
    }

    public static IEnumerator YieldWaitUntilThenDelay(this ScriptHost host, ConditionDelegate condition, float delay, System.Action onComplete = null)
    {
        // The condition is rechecked every delay seconds; once true, onComplete runs with no
        // further wait.
        while (!condition())
        {
            yield return new WaitForSeconds(delay);
        }

        onComplete?.Invoke();
    }

    public static IEnumerator YieldRepeatWithDelay(this ScriptHost host, int count, IndexedStep step, float interval, System.Action onComplete = null)
    {
        int index = 0;
        while (index < count)
        {
            // step receives 0 to count-1. The wait also follows the last call, and a count of 0 or
            // less completes at once.
            step(index++);
            yield return new WaitForSeconds(interval);
        }

        onComplete?.Invoke();
    }
}
}
