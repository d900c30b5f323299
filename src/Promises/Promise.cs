using System;
using System.Collections.Generic;
using System.Linq;

namespace Promises
{
    /// <summary>
    /// The state of a promise: it starts pending and settles once, resolved or rejected.
    /// </summary>
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved,
    }

    /// <summary>
    /// The states under the name some callers use.
    /// </summary>
    public static class EPromiseState
    {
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

        void Done();
        void Done(Action onResolved);
        void Done(Action onResolved, Action<Exception> onRejected);

        IPromise2 IBJOBKOHHOD(Action onResolved);
        IPromise2 IBJOBKOHHOD(Action onResolved, Action<Exception> onRejected);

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
        IPromise2 PGPAELNFNHM(Action onResolved);
    }

    /// <summary>
    /// A promise with no value. Handlers added after it settles run at once; handlers added
    /// before run, in the order they were added, when it settles.
    /// </summary>
    public class Promise : IPromise2
    {
        /// <summary>Raised for a rejection that reaches Done with no handler.</summary>
        public static event EventHandler<Exception> UnhandledException;

        private Exception rejectionException;
        private List<Action> resolveHandlers;
        private List<Action<Exception>> rejectHandlers;

        public PromiseState CurState { get; private set; }

        public Promise()
        {
            CurState = PromiseState.Pending;
        }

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
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("Attempt to resolve a promise that is already in state: " + CurState);
            }
            CurState = PromiseState.Resolved;
            var handlers = resolveHandlers;
            ClearHandlers();
            if (handlers != null)
            {
                foreach (var handler in handlers)
                {
                    handler();
                }
            }
        }

        public void GNIMFPLPLFN()
        {
            Resolve();
        }

        public void Complete2()
        {
            Resolve();
        }

        public void JJLDKNGKMGL(Exception ex)
        {
            Reject(ex);
        }

        public void Reject(Exception ex)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("Attempt to reject a promise that is already in state: " + CurState);
            }
            rejectionException = ex;
            CurState = PromiseState.Rejected;
            var handlers = rejectHandlers;
            ClearHandlers();
            if (handlers != null)
            {
                foreach (var handler in handlers)
                {
                    handler(ex);
                }
            }
        }

        private void ClearHandlers()
        {
            resolveHandlers = null;
            rejectHandlers = null;
        }

        /// <summary>Runs onResolved or onRejected once this promise settles.</summary>
        internal void AddHandlers(Action onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved)
            {
                onResolved();
            }
            else if (CurState == PromiseState.Rejected)
            {
                onRejected(rejectionException);
            }
            else
            {
                (resolveHandlers = resolveHandlers ?? new List<Action>()).Add(onResolved);
                (rejectHandlers = rejectHandlers ?? new List<Action<Exception>>()).Add(onRejected);
            }
        }

        internal static void PropagateUnhandled(Exception ex)
        {
            UnhandledException?.Invoke(null, ex);
        }

        public IPromise2 Then(Action onResolved)
        {
            return Then(onResolved, null);
        }

        public IPromise2 Then(Action onResolved, Action<Exception> onRejected)
        {
            var result = new Promise();
            AddHandlers(() =>
            {
                try
                {
                    onResolved?.Invoke();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }
                result.Resolve();
            }, ex =>
            {
                if (onRejected == null)
                {
                    result.Reject(ex);
                    return;
                }
                try
                {
                    onRejected(ex);
                }
                catch (Exception inner)
                {
                    result.Reject(inner);
                    return;
                }
                result.Resolve();
            });
            return result;
        }

        public IPromise2 Then(Func<IPromise2> onResolved)
        {
            var result = new Promise();
            AddHandlers(() =>
            {
                IPromise2 next;
                try
                {
                    next = onResolved();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }
                next.Then(result.Resolve, result.Reject);
            }, result.Reject);
            return result;
        }

        public IPromise<T> Then<T>(Func<IPromise<T>> onResolved)
        {
            var result = new Promise2<T>();
            AddHandlers(() =>
            {
                IPromise<T> next;
                try
                {
                    next = onResolved();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }
                next.Then(result.Resolve, result.Reject);
            }, result.Reject);
            return result;
        }

        public void Done()
        {
            Catch(PropagateUnhandled);
        }

        public void Done(Action onResolved)
        {
            Then(onResolved).Catch(PropagateUnhandled);
        }

        public void Done(Action onResolved, Action<Exception> onRejected)
        {
            Then(onResolved, onRejected).Catch(PropagateUnhandled);
        }

        public IPromise2 IBJOBKOHHOD(Action onResolved)
        {
            return Then(onResolved);
        }

        public IPromise2 IBJOBKOHHOD(Action onResolved, Action<Exception> onRejected)
        {
            return Then(onResolved, onRejected);
        }

        public IPromise2 Catch(Action<Exception> onRejected)
        {
            return Then(null, onRejected);
        }

        public IPromise2 Finally(Action onComplete)
        {
            var result = new Promise();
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
            Action next = () =>
            {
                IPromise2 promise;
                try
                {
                    promise = onComplete();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }
                promise.Then(result.Resolve, result.Reject);
            };
            AddHandlers(next, _ => next());
            return result;
        }

        /// <summary>Runs onComplete once this settles, resolved or rejected.</summary>
        public IPromise2 ContinueWith(Action onComplete)
        {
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
        public IPromise2 PGPAELNFNHM(Action onResolved) => Then(onResolved);

        public static IPromise2 Resolved()
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        public static IPromise2 HOILOGFKOAE()
        {
            return Resolved();
        }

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
            var list = promises.ToArray();
            var result = new Promise();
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
                    if (remaining == 0 && result.CurState == PromiseState.Pending)
                    {
                        result.Resolve();
                    }
                }, ex =>
                {
                    if (result.CurState == PromiseState.Pending)
                    {
                        result.Reject(ex);
                    }
                });
            }
            return result;
        }

        public static IPromise2 JFKPFOBFNPD(params IPromise2[] promises)
        {
            return All(promises);
        }

        public static IPromise2 JFKPFOBFNPD(IEnumerable<IPromise2> promises)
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
            IPromise2 chain = Resolved();
            foreach (var step in steps)
            {
                var current = step;
                chain = chain.Then(current);
            }
            return chain;
        }

        public static IPromise2 CKIAKCPNJEE(params Func<IPromise2>[] steps)
        {
            return Sequence(steps);
        }

        public static IPromise2 CKIAKCPNJEE(IEnumerable<Func<IPromise2>> steps)
        {
            return Sequence(steps);
        }
    }
}
