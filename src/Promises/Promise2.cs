/*
 * Defines a typed promise whose Resolve, Reject and every registered handler go through one
 * private settlement object. Each chaining call builds a fresh promise and wires this one's
 * outcome into it. Then is the core: Catch, AndThen, Done and the alias methods all reduce to it,
 * so a chain is a series of new promises, each fed by the one before. The Then overloads that take
 * a promise-returning function make their result follow the inner promise. All joins many promises
 * into one that collects their values by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Promises
{
    /// <summary>
    /// A promise of a value of type T.
    /// </summary>
    public interface IPromise<T>
    {
        PromiseState CurState { get; }

        IPromise<T> Then(Action<T> onResolved);
        IPromise<T> Then(Action<T> onResolved, Action<Exception> onRejected);
        IPromise2 Then(Func<T, IPromise2> onResolved);
        IPromise<TNext> Then<TNext>(Func<T, IPromise<TNext>> onResolved);

        void Done();
        void Done(Action<T> onResolved);
        void Done(Action<T> onResolved, Action<Exception> onRejected);

        IPromise<T> AndThen(Action onResolved);
        IPromise<T> AndThen(Action<T> onResolved);
        IPromise<T> AndThen(Action<T> onResolved, Action<Exception> onRejected);

        IPromise<T> Catch(Action<Exception> onRejected);
        IPromise<T> Finally(Action onComplete);
        IPromise2 ContinueWith(Action onComplete);
        IPromise2 ContinueWith(Action<T> onComplete);
        IPromise2 ContinueWithAction(Action onComplete);
        IPromise2 ContinueWithAction(Action<T> onComplete);

        // Other names under which callers add a completion handler.
        IPromise<T> Subscribe(Action<T> onResolved);
        IPromise<T> OnResolved(Action<T> onResolved);
        IPromise<T> OnComplete(Action<T> onResolved);
        IPromise<T> OnFinished(Action<T> onResolved);
        IPromise<T> WhenResolved(Action<T> onResolved);
    }

    /// <summary>
    /// A promise of a value. Handlers added after it settles run at once; handlers added
    /// before run, in the order they were added, when it settles.
    /// </summary>
    public class Promise2<T> : IPromise<T>
    {
        private readonly Settlement<T> settlement = new Settlement<T>();

        /// <summary>
        /// Reports the settlement's state; All reads it so that its result is settled only once.
        /// </summary>
        public PromiseState CurState => settlement.State;

        public Promise2()
        {
        }

        /// <summary>
        /// The resolver gets this promise's own Resolve and Reject; anything it throws is passed to
        /// Reject rather than escaping the constructor.
        /// </summary>
        public Promise2(Action<Action<T>, Action<Exception>> resolver) : this()
        {
            try
            {
                resolver(Resolve, Reject);
            }
            catch (Exception ex)
            {
                Reject(ex);
            }
        }

        public void Resolve(T value)
        {
            settlement.Resolve(value);
        }

        public void Reject(Exception ex)
        {
            settlement.Reject(ex);
        }

        /// <summary>
        /// Single entry point for handlers: Then, Finally and ContinueWith call it, and every other
        /// chaining method calls one of those.
        /// </summary>
        private void AddHandlers(Action<T> onResolved, Action<Exception> onRejected)
        {
            settlement.Add(onResolved, onRejected);
        }

        public IPromise<T> Then(Action<T> onResolved)
        {
            return Then(onResolved, null);
        }

        /// <summary>
        /// Runs onResolved with the value and passes the value on; onRejected handles a rejection,
        /// after which the result resolves with default(T).
        /// </summary>
        public IPromise<T> Then(Action<T> onResolved, Action<Exception> onRejected)
        {
            var result = new Promise2<T>();
            // onResolved may be null, as when Catch calls this, and the value is then handed on
            // unchanged; result.Reject is given to Settlement.Run as its failure step.
            AddHandlers(value => Settlement.Run(() => onResolved?.Invoke(value), () => result.Resolve(value), result.Reject), ex =>
            {
                // With no rejection handler the exception goes straight to result, so a later
                // Catch in the chain still sees it.
                if (onRejected == null)
                {
                    result.Reject(ex);
                    return;
                }
                Settlement.Run(() => onRejected(ex), () => result.Resolve(default(T)), result.Reject);
            });
            return result;
        }

        public IPromise2 Then(Func<T, IPromise2> onResolved)
        {
            var result = new Promise();
            // If this promise rejects, onResolved is never called and the exception goes to
            // result; otherwise the promise onResolved returns is followed and its outcome copied
            // into result.
            AddHandlers(value => Settlement.Follow(() => onResolved(value), next => next.Then(result.Resolve, result.Reject), result.Reject), result.Reject);
            return result;
        }

        public IPromise<TNext> Then<TNext>(Func<T, IPromise<TNext>> onResolved)
        {
            var result = new Promise2<TNext>();
            AddHandlers(value => Settlement.Follow(() => onResolved(value), next => next.Then(result.Resolve, result.Reject), result.Reject), result.Reject);
            return result;
        }

        public void Done()
        {
            // Hands any rejection to Promise.PropagateUnhandled; the promise Catch returns is
            // dropped, which ends the chain.
            Catch(Promise.PropagateUnhandled);
        }

        public void Done(Action<T> onResolved)
        {
            // Without onRejected, a rejection of this promise passes through Then's result into
            // the Catch.
            Then(onResolved).Catch(Promise.PropagateUnhandled);
        }

        public void Done(Action<T> onResolved, Action<Exception> onRejected)
        {
            Then(onResolved, onRejected).Catch(Promise.PropagateUnhandled);
        }

        public IPromise<T> AndThen(Action onResolved)
        {
            return Then(_ => onResolved());
        }

        public IPromise<T> AndThen(Action<T> onResolved)
        {
            return Then(onResolved);
        }

        public IPromise<T> AndThen(Action<T> onResolved, Action<Exception> onRejected)
        {
            return Then(onResolved, onRejected);
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            // Then with a null onResolved passes a value through untouched; a handled rejection
            // yields default(T), for example 0 for int.
            return Then(null, onRejected);
        }

        public IPromise<T> Finally(Action onComplete)
        {
            var result = new Promise2<T>();
            // onComplete runs first on both paths, then the same value or exception is passed on.
            // It is called directly rather than through Settlement.Run, so if it throws, the line
            // after it is not reached.
            AddHandlers(value =>
            {
                onComplete();
                result.Resolve(value);
            }, ex =>
            {
                onComplete();
                result.Reject(ex);
            });
            return result;
        }

        public IPromise2 ContinueWith(Action onComplete)
        {
            return ContinueWith(_ => onComplete());
        }

        /// <summary>Runs onComplete once this settles, with the value, or default(T) after a rejection.</summary>
        public IPromise2 ContinueWith(Action<T> onComplete)
        {
            var result = new Promise();
            Action<T> next = value => Settlement.Run(() => onComplete(value), result.Resolve, result.Reject);
            // The rejection branch discards the exception and runs onComplete with default(T), so
            // this promise's exception never reaches result.
            AddHandlers(next, _ => next(default(T)));
            return result;
        }

        public IPromise2 ContinueWithAction(Action onComplete)
        {
            return ContinueWith(onComplete);
        }

        public IPromise2 ContinueWithAction(Action<T> onComplete)
        {
            return ContinueWith(onComplete);
        }

        public IPromise<T> Subscribe(Action<T> onResolved) => Then(onResolved);
        public IPromise<T> OnResolved(Action<T> onResolved) => Then(onResolved);
        public IPromise<T> OnComplete(Action<T> onResolved) => Then(onResolved);
        public IPromise<T> OnFinished(Action<T> onResolved) => Then(onResolved);
        public IPromise<T> WhenResolved(Action<T> onResolved) => Then(onResolved);

        public static IPromise<T> Resolved(T value)
        {
            // Resolved before any handler can be attached.
            var promise = new Promise2<T>();
            promise.Resolve(value);
            return promise;
        }

        public static IPromise<T> Rejected(Exception ex)
        {
            var promise = new Promise2<T>();
            promise.Reject(ex);
            return promise;
        }

        public void Fail(Exception ex)
        {
            Reject(ex);
        }

        /// <summary>Resolves with every value, in order, once all resolve; rejects with the first rejection.</summary>
        public static IPromise<IEnumerable<T>> All(params IPromise<T>[] promises)
        {
            return All((IEnumerable<IPromise<T>>)promises);
        }

        public static IPromise<IEnumerable<T>> All(IEnumerable<IPromise<T>> promises)
        {
            // The input is enumerated once, so the length fixed here matches the number of slots.
            var list = promises.ToArray();
            // Values are stored by input position, not arrival order: if the second promise
            // resolves before the first, values still ends up as [first, second].
            var values = new T[list.Length];
            var result = new Promise2<IEnumerable<T>>();
            int remaining = list.Length;
            // With no inputs nothing would ever decrement remaining, so the empty array is
            // resolved at once.
            if (remaining == 0)
            {
                result.Resolve(values);
                return result;
            }
            for (int i = 0; i < list.Length; i++)
            {
                // Copies i so that each handler writes its own slot; the loop variable is shared
                // by all the lambdas.
                int index = i;
                list[i].Then(value =>
                {
                    values[index] = value;
                    remaining--;
                    // After a rejection, later values still fill their slots, but the Pending
                    // check keeps result from being resolved as well.
                    if (remaining == 0 && result.CurState == PromiseState.Pending)
                    {
                        result.Resolve(values);
                    }
                }, ex =>
                {
                    // Only the first rejection settles result; later ones are ignored.
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Reject(ex);
                    }
                });
            }
            return result;
        }
    }
}
