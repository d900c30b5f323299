/*
 * Implements callback promises that run entirely synchronously: settling a promise, or adding a
 * handler to one already settled, calls the handlers right away on the caller's stack, with no
 * scheduler or thread. Promise keeps its state in a Settlement<object>, and every chaining method
 * creates a fresh result promise, registers a pair of handlers through AddHandlers, and settles
 * the result from them. Handler calls go through Settlement.Run or Settlement.Follow, which turn a
 * throw into a rejection of the result and mark the exception in Exception.Data. A marked
 * rejection that reaches a promise with nothing listening is logged, and a rejection that reaches
 * Done goes to UnhandledException or the Unity log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Promises
{
    /// <summary>
    /// The state of a promise: it starts pending and settles once, resolved or rejected.
    /// </summary>
    public enum PromiseState
    {
        /// <summary>
        /// Pending is the first member, so default(PromiseState) is Pending.
        /// </summary>
        Pending,
        Rejected,
        Resolved,
    }

    /// <summary>
    /// The states under the name some callers use.
    /// </summary>
    public static class EPromiseState
    {
        /// <summary>
        /// These are constants, so these names can also serve as case labels and default parameter
        /// values.
        /// </summary>
        public const PromiseState Pending = PromiseState.Pending;
        public const PromiseState Rejected = PromiseState.Rejected;
        public const PromiseState Resolved = PromiseState.Resolved;
    }

    /// <summary>
    /// A promise with no value: an operation that completes or fails later.
    /// </summary>
    public interface IPromise2
    {
        PromiseState CurState { get; }

        IPromise2 Then(Action onResolved);
        IPromise2 Then(Action onResolved, Action<Exception> onRejected);
        IPromise2 Then(Func<IPromise2> onResolved);
        IPromise<T> Then<T>(Func<IPromise<T>> onResolved);

        /// <summary>
        /// In Promise the Done overloads return nothing and send any rejection still unhandled at
        /// the end of the chain to PropagateUnhandled.
        /// </summary>
        void Done();
        void Done(Action onResolved);
        void Done(Action onResolved, Action<Exception> onRejected);

        IPromise2 AndThen(Action onResolved);
        IPromise2 AndThen(Action onResolved, Action<Exception> onRejected);

        IPromise2 Catch(Action<Exception> onRejected);
        IPromise2 Finally(Action onComplete);
        IPromise2 ContinueWith(Func<IPromise2> onComplete);
        IPromise2 ContinueWith(Action onComplete);
        IPromise2 ContinueWithAction(Action onComplete);

        // Other names under which callers add a completion handler.
        IPromise2 OnOpened(Action onResolved);
        IPromise2 WhenDone(Action onResolved);
        IPromise2 OnComplete(Action onResolved);
        IPromise2 OnCompleted(Action onResolved);
        IPromise2 OnFinished(Action onResolved);
        IPromise2 WhenResolved(Action onResolved);
    }

    /// <summary>
    /// A promise with no value. Handlers added after it settles run at once; handlers added
    /// before run, in the order they were added, when it settles.
    /// </summary>
    public class Promise : IPromise2
    {
        /// <summary>Raised for a rejection that reaches Done; with no subscriber it is logged.</summary>
        public static event EventHandler<Exception> UnhandledException;

        /// <summary>
        /// Its stored value is always null, since Resolve passes null.
        /// </summary>
        private readonly Settlement<object> settlement = new Settlement<object>();

        public PromiseState CurState => settlement.State;

        public Promise()
        {
        }

        /// <summary>
        /// The resolver runs synchronously inside the constructor with Resolve and Reject as its
        /// callbacks, so the promise may already be settled when the constructor returns. Only a
        /// throw while still pending becomes a rejection; once the resolver has settled the
        /// promise, Reject in the catch throws InvalidOperationException out of the constructor.
        /// </summary>
        public Promise(Action<Action, Action<Exception>> resolver) : this()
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

        public void Resolve()
        {
            // A second Resolve or Reject on the same promise throws InvalidOperationException from
            // the settlement and keeps the first outcome.
            settlement.Resolve(null);
        }

        public void Fulfill()
        {
            Resolve();
        }

        public void Complete2()
        {
            Resolve();
        }

        public void Fail(Exception ex)
        {
            Reject(ex);
        }

        public void Reject(Exception ex)
        {
            settlement.Reject(ex);
        }

        /// <summary>Runs onResolved or onRejected once this promise settles.</summary>
        private void AddHandlers(Action onResolved, Action<Exception> onRejected)
        {
            // The settlement's value is ignored here; onRejected must be non-null, because
            // Settlement.Add invokes it directly.
            settlement.Add(_ => onResolved(), onRejected);
        }

        internal static void PropagateUnhandled(Exception ex)
        {
            if (UnhandledException != null)
            {
                // The event is raised with a null sender.
                UnhandledException(null, ex);
            }
            else
            {
                Debug.LogException(ex);
            }
        }

        public IPromise2 Then(Action onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise2 Then(Action onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            // Example: if this promise resolves and onResolved throws X, Run marks X and result
            // rejects with it; if onResolved returns normally, or is null, result resolves.
            AddHandlers(() => Settlement.Run(() => onResolved?.Invoke(), result.Resolve, result.Reject), ex =>
            {
                // With no rejection handler the exception passes to result unchanged, so a chain
                // of plain Then calls carries the first failure down to the next Catch.
                if (onRejected == null)
                {
                    result.Reject(ex);
                    return;
                }
                // A rejection handler that returns normally recovers the chain: result resolves
                // rather than rejects.
                Settlement.Run(() => onRejected(ex), result.Resolve, result.Reject);
            });
            return result;
        }

        public IPromise2 Then(Func<IPromise2> onResolved)
        {
            var result = new Promise();
            // result takes the outcome of the promise that onResolved returns; a rejection of this
            // promise skips onResolved and goes straight to result.
            AddHandlers(() => Settlement.Follow(onResolved, next => next.Then(result.Resolve, result.Reject), result.Reject), result.Reject);
            return result;
        }

        public IPromise<T> Then<T>(Func<IPromise<T>> onResolved)
        {
            var result = new Promise2<T>();
            AddHandlers(() => Settlement.Follow(onResolved, next => next.Then(result.Resolve, result.Reject), result.Reject), result.Reject);
            return result;
        }

        public void Done()
        {
            // The promise that Catch returns is dropped, which ends the chain.
            Catch(PropagateUnhandled);
        }

        public void Done(Action onResolved)
        {
            // A throw from onResolved also rejects the intermediate promise and so reaches
            // PropagateUnhandled.
            Then(onResolved).Catch(PropagateUnhandled);
        }

        public void Done(Action onResolved, Action<Exception> onRejected)
        {
            // Here PropagateUnhandled sees only exceptions thrown by onResolved or onRejected,
            // since onRejected handles this promise's own rejection.
            Then(onResolved, onRejected).Catch(PropagateUnhandled);
        }

        public IPromise2 AndThen(Action onResolved)
        {
            return Then(onResolved);
        }

        public IPromise2 AndThen(Action onResolved, Action<Exception> onRejected)
        {
            return Then(onResolved, onRejected);
        }

        public IPromise2 Catch(Action<Exception> onRejected)
        {
            // The returned promise resolves both when this one resolves and when onRejected runs
            // without throwing.
            return Then(null, onRejected);
        }

        public IPromise2 Finally(Action onComplete)
        {
            var result = new Promise();
            // onComplete runs on either outcome, and result then settles with the same outcome as
            // this promise.
            AddHandlers(() =>
            {
                onComplete();
                result.Resolve();
            }, ex =>
            {
                onComplete();
                result.Reject(ex);
            });
            return result;
        }

        public IPromise2 ContinueWith(Func<IPromise2> onComplete)
        {
            var result = new Promise();
            // The same step runs on both outcomes; the rejection's exception is discarded, and
            // result follows the promise that onComplete returns.
            Action next = () => Settlement.Follow(onComplete, promise => promise.Then(result.Resolve, result.Reject), result.Reject);
            AddHandlers(next, _ => next());
            return result;
        }

        /// <summary>Runs onComplete once this settles, resolved or rejected.</summary>
        public IPromise2 ContinueWith(Action onComplete)
        {
            // onComplete runs inside Follow's make step, so a throw from it rejects result with
            // the marked exception.
            return ContinueWith(() =>
            {
                onComplete();
                return Resolved();
            });
        }

        public IPromise2 ContinueWithAction(Action onComplete)
        {
            return ContinueWith(onComplete);
        }

        public IPromise2 OnOpened(Action onResolved) => Then(onResolved);
        public IPromise2 WhenDone(Action onResolved) => Then(onResolved);
        public IPromise2 OnComplete(Action onResolved) => Then(onResolved);
        public IPromise2 OnCompleted(Action onResolved) => Then(onResolved);
        public IPromise2 OnFinished(Action onResolved) => Then(onResolved);
        public IPromise2 WhenResolved(Action onResolved) => Then(onResolved);

        /// <summary>
        /// Returns a new, already resolved promise on each call; handlers added to it run at once.
        /// </summary>
        public static IPromise2 Resolved()
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        public static IPromise2 AlreadyResolved()
        {
            return Resolved();
        }

        /// <summary>
        /// Nothing waits on the new promise when it rejects, so the settlement logs ex here only if
        /// it already carries the thrown-by-handler mark.
        /// </summary>
        public static IPromise2 Rejected(Exception ex)
        {
            var promise = new Promise();
            promise.Reject(ex);
            return promise;
        }

        /// <summary>Resolves when every promise resolves; rejects with the first rejection.</summary>
        public static IPromise2 All(params IPromise2[] promises)
        {
            return All((IEnumerable<IPromise2>)promises);
        }

        public static IPromise2 All(IEnumerable<IPromise2> promises)
        {
            // The input is enumerated once, so the count and the set of promises are fixed here.
            var list = promises.ToArray();
            var result = new Promise();
            // Shared by every closure below. Example: with three promises it drops 3, 2, 1, 0, and
            // the third resolution settles result.
            int remaining = list.Length;
            if (remaining == 0)
            {
                result.Resolve();
                return result;
            }
            foreach (var promise in list)
            {
                promise.Then(() =>
                {
                    remaining--;
                    // The state check is needed because an earlier rejection may already have
                    // settled result, and settling twice throws.
                    if (remaining == 0 && result.CurState == PromiseState.Pending)
                    {
                        result.Resolve();
                    }
                }, ex =>
                {
                    // Only the first rejection counts; later ones find result settled and are
                    // ignored.
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Reject(ex);
                    }
                });
            }
            return result;
        }

        public static IPromise2 WhenAll(params IPromise2[] promises)
        {
            return All(promises);
        }

        public static IPromise2 WhenAll(IEnumerable<IPromise2> promises)
        {
            return All(promises);
        }

        /// <summary>Starts each step when the one before has resolved.</summary>
        public static IPromise2 Sequence(params Func<IPromise2>[] steps)
        {
            return Sequence((IEnumerable<Func<IPromise2>>)steps);
        }

        public static IPromise2 Sequence(IEnumerable<Func<IPromise2>> steps)
        {
            // Starting from a resolved promise makes the first step run synchronously inside this
            // call. Each later step is invoked only when the one before resolves, and a rejection
            // skips all remaining steps and reaches the returned promise. With no steps the result
            // is already resolved.
            IPromise2 chain = Resolved();
            foreach (var step in steps)
            {
                var current = step;
                chain = chain.Then(current);
            }
            return chain;
        }

        public static IPromise2 InSequence(params Func<IPromise2>[] steps)
        {
            return Sequence(steps);
        }

        public static IPromise2 InSequence(IEnumerable<Func<IPromise2>> steps)
        {
            return Sequence(steps);
        }
    }

    /// <summary>
    /// The state, the settled value or exception and the waiting handlers of a promise, shared by
    /// Promise and Promise2: it settles once, and handlers run in the order they were added.
    /// </summary>
    internal sealed class Settlement<T>
    {
        /// <summary>
        /// value and exception keep the outcome for handlers added after settling.
        /// </summary>
        private T value;
        private Exception exception;
        /// <summary>
        /// Both lists stay null until a handler is added while pending. They grow together, so each
        /// index holds one pair, and they are cleared on settling.
        /// </summary>
        private List<Action<T>> resolveHandlers;
        private List<Action<Exception>> rejectHandlers;

        public PromiseState State { get; private set; } = PromiseState.Pending;

        public void Resolve(T result)
        {
            // The handlers are taken before Settle clears the lists, so they still run while the
            // settled promise drops its references to them.
            var handlers = resolveHandlers;
            // State changes before the handlers run, so a handler that adds another handler to
            // this promise has it run at once instead of being appended to the list being walked.
            Settle(PromiseState.Resolved, "resolve");
            value = result;
            // Handlers run synchronously in the order added; a throw from one stops the rest and
            // propagates to the caller of Resolve.
            handlers?.ForEach(handler => handler(result));
        }

        public void Reject(Exception ex)
        {
            var handlers = rejectHandlers;
            Settle(PromiseState.Rejected, "reject");
            exception = ex;
            // A throw from a handler that reaches a promise with no handler waiting is logged, as
            // the engine logs a throw from a callback.
            if (handlers == null && ex.Data.Contains(Settlement.ThrownKey))
            {
                Debug.LogException(ex);
            }
            handlers?.ForEach(handler => handler(ex));
        }

        private void Settle(PromiseState state, string verb)
        {
            // The check comes before any change, so a second settle attempt leaves the first
            // outcome intact; example message: "Attempt to resolve a promise that is already in
            // state: Rejected".
            if (State != PromiseState.Pending)
            {
                throw new InvalidOperationException("Attempt to " + verb + " a promise that is already in state: " + State);
            }
            State = state;
            resolveHandlers = null;
            rejectHandlers = null;
        }

        /// <summary>Runs onResolved or onRejected once this settles, at once if it has.</summary>
        public void Add(Action<T> onResolved, Action<Exception> onRejected)
        {
            // A settled promise runs the matching handler at once on the caller's stack; only a
            // pending one queues both handlers.
            if (State == PromiseState.Resolved)
            {
                onResolved(value);
            }
            else if (State == PromiseState.Rejected)
            {
                onRejected(exception);
            }
            else
            {
                (resolveHandlers = resolveHandlers ?? new List<Action<T>>()).Add(onResolved);
                (rejectHandlers = rejectHandlers ?? new List<Action<Exception>>()).Add(onRejected);
            }
        }
    }

    /// <summary>The steps of a chained handler that Promise and Promise2 share.</summary>
    internal static class Settlement
    {
        /// <summary>Marks, in Exception.Data, an exception that a handler threw.</summary>
        public const string ThrownKey = "Promises.ThrownByHandler";

        /// <summary>Runs action, then onDone; a throw from action goes to onError instead.</summary>
        public static void Run(Action action, Action onDone, Action<Exception> onError)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // The mark travels with the exception object as it is passed down a chain, so a
                // later Reject with no handlers waiting logs it.
                ex.Data[ThrownKey] = true;
                onError(ex);
                return;
            }
            // onDone runs outside the try, so a throw from it reaches the caller rather than
            // onError.
            onDone();
        }

        /// <summary>Makes the next promise and hands it to follow; a throw from make goes to onError instead.</summary>
        public static void Follow<TPromise>(Func<TPromise> make, Action<TPromise> follow, Action<Exception> onError)
        {
            TPromise next;
            try
            {
                next = make();
            }
            catch (Exception ex)
            {
                ex.Data[ThrownKey] = true;
                onError(ex);
                return;
            }
            // As with Run's onDone, follow runs outside the try, so only a throw from make goes to
            // onError.
            follow(next);
        }
    }
}
