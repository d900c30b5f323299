/*
 * Pins down the promise library's contract by settling hand-made promises in chosen orders:
 * handlers run synchronously on settlement, sequences and joins wait for their inputs, rejection
 * bypasses Then, and a promise settles only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Promises;
using Xunit;

namespace Rebellion.Tests
{
    public class PromiseTests
    {
        [Fact]
        public void SequenceStartsEachStepAfterThePreviousResolves()
        {
            var log = new List<string>();
            var first = new Promise();
            var second = new Promise();
            // Sequence calls each factory lazily: the second factory has not run until the first
            // promise settles.
            var done = Promise.Sequence(() => { log.Add("a"); return first; }, () => { log.Add("b"); return second; });
            done.Then(() => log.Add("done"));
            Assert.Equal(new[] { "a" }, log);
            first.Resolve();
            Assert.Equal(new[] { "a", "b" }, log);
            second.Fulfill();
            Assert.Equal(new[] { "a", "b", "done" }, log);
        }

        [Fact]
        public void AllWaitsForEveryPromiseAndRejectsOnTheFirstFailure()
        {
            var a = new Promise();
            var b = new Promise();
            bool resolved = false;
            Promise.WhenAll(a, b).AndThen(() => resolved = true);
            a.Resolve();
            Assert.False(resolved);
            b.Resolve();
            Assert.True(resolved);

            var c = new Promise();
            Exception caught = null;
            // The second input never settles, yet Catch fires on c's failure alone, so a join
            // rejects without waiting for the rest.
            Promise.All(c, new Promise()).Catch(ex => caught = ex);
            c.Fail(new InvalidOperationException("boom"));
            Assert.Equal("boom", caught.Message);
        }

        [Fact]
        public void ValuesFlowThroughThenAndAllKeepsTheirOrder()
        {
            var first = new Promise2<int>();
            var second = new Promise2<int>();
            IEnumerable<int> values = null;
            Promise2<int>.All(first, second).Then(v => values = v);
            // Settled out of order on purpose: the joined values still follow the argument order,
            // 1 then 2.
            second.Resolve(2);
            first.Resolve(1);
            Assert.Equal(new[] { 1, 2 }, values.ToArray());

            string text = null;
            // A Then callback that returns a promise is flattened: the next Then receives its
            // value, "n" + 5 = "n5", and because both are already resolved the chain completes
            // before the assert.
            Promise2<int>.Resolved(5).Then(v => Promise2<string>.Resolved("n" + v)).Then(s => text = s);
            Assert.Equal("n5", text);
        }

        [Fact]
        public void RejectionSkipsThenHandlersAndContinueWithSeesTheDefault()
        {
            var p = new Promise2<bool>();
            bool thenRan = false;
            bool? seen = null;
            p.Then(_ => thenRan = true);
            // ContinueWith also runs on rejection, passing default(bool), which is false, so seen
            // is checked as false rather than null.
            p.ContinueWith(r => seen = r);
            p.Reject(new Exception("x"));
            Assert.False(thenRan);
            Assert.False(seen.Value);
            Assert.Equal(PromiseState.Rejected, p.CurState);
        }

        [Fact]
        public void ExceptionInAHandlerRejectsTheChainedPromise()
        {
            Exception caught = null;
            Promise.Resolved().Then(() => throw new ArgumentException("bad")).Catch(ex => caught = ex);
            Assert.IsType<ArgumentException>(caught);
        }

        [Fact]
        public void APromiseSettlesOnlyOnce()
        {
            var p = new Promise2<int>();
            p.Resolve(1);
            Assert.Throws<InvalidOperationException>(() => p.Resolve(2));
            Assert.Throws<InvalidOperationException>(() => p.Reject(new Exception()));
            int late = 0;
            // Attached after settlement, the handler runs at once with the stored value 1; the
            // refused second Resolve left it unchanged.
            p.Then(v => late = v);
            Assert.Equal(1, late);
        }
    }
}
