/*
 * Checks multithreaded evaluation on the enterprise configuration. MultithreadedForEach is
 * compared with a plain ForEach over the integers 1 to 50, with the thread count read from a
 * string expression and an error from one item passed back to the caller. The pool-based
 * item-mapping iterator and the focus tracker shared across threads are checked too. The probe
 * Twice records which threads evaluate it, so a test can tell whether work left the calling
 * thread, and Sink collects what processLeavingTail pushes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using com.weldelia.config;
using com.weldelia.ee.optim;
using net.sf.saxon;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.value;
using Xunit;
using static Weldelia.Tests.ConfigurationTests;

namespace Weldelia.Tests
{
    public class MultithreadingTests
    {
        // Context item times 2; notes its thread and whether position() and last() match an input of 1 to 50.
        sealed class Twice : Expression
        {
            /// <summary>
            /// Keys are managed thread ids. A concurrent dictionary is needed because evaluateItem
            /// runs on worker threads.
            /// </summary>
            internal readonly ConcurrentDictionary<int, bool> threads = new();
            /// <summary>
            /// When set, it is thrown for item 30, so a test can check that the same exception
            /// object reaches the caller.
            /// </summary>
            internal XPathException error;
            /// <summary>
            /// Only ever set to true, so one wrong position or last anywhere leaves it true.
            /// </summary>
            internal bool focusWrong;
            public override Item evaluateItem(XPathContext c)
            {
                threads[Environment.CurrentManagedThreadId] = true;
                FocusIterator f = ((XPathContextMinor)c).getCurrentIterator();
                long v = ((IntegerValue)f.current()).longValue();
                focusWrong |= f.position() != v || ((XPathContextMinor)c).getLast() != 50;
                return v == 30 && error != null ? throw error : new Int64Value(v * 2);
            }
        }

        sealed class Sink : Outputter
        {
            internal readonly List<long> got = new();
            public override void append(Item i) => got.Add(((IntegerValue)i).longValue());
        }

        /// <summary>
        /// Lets a lambda act as the mapping function; returning null drops the item.
        /// </summary>
        sealed class Fn : ItemMappingFunction
        {
            internal Func<long, Item> f;
            public Item mapItem(Item i) => f(((IntegerValue)i).longValue());
        }

        /// <summary>
        /// Requests the enterprise class by name, which the factory is shown to accept.
        /// </summary>
        static Configuration EE() => ProfessionalConfiguration.makeProfessionalConfiguration(null, "com.weldelia.config.EnterpriseConfiguration");
        static SequenceExtent Ints(int n) => new SequenceExtent(Enumerable.Range(1, n).Select(i => (Item)new Int64Value(i)).ToList());
        /// <summary>
        /// Maps the action over 1 to 50, passing the thread count as a string literal, as a threads
        /// value would arrive.
        /// </summary>
        static MultithreadedForEach Mfe(Expression action, string threads) => new MultithreadedForEach(new Literal(Ints(50)), action, false, new Literal((GroundedValue)Str(threads)));
        static List<long> Longs(SequenceIterator it) { var r = new List<long>(); for (Item i; (i = it.next()) != null;) r.Add(((IntegerValue)i).longValue()); return r; }

        [Fact]
        public void ForEachOnThreadsKeepsOrderAndOneThreadIsSequential()
        {
            Configuration config = EE();
            // The sequential ForEach gives the reference result 2, 4, up to 100.
            List<long> seq = Longs(new ForEach(new Literal(Ints(50)), new Twice(), false, null).iterate(NewContext(config)));
            Assert.Equal(Enumerable.Range(1, 50).Select(i => 2L * i), seq);
            var act = new Twice();
            // With four threads, both pulling and pushing give the same order, the action never
            // runs on the test thread, and position and last still match.
            Assert.Equal(seq, Longs(Mfe(act, "4").iterate(NewContext(config))));
            var sink = new Sink();
            Assert.Null(Mfe(act, "4").processLeavingTail(sink, NewContext(config)));
            Assert.Equal(seq, sink.got);
            Assert.DoesNotContain(Environment.CurrentManagedThreadId, act.threads.Keys);
            Assert.False(act.focusWrong);
            // With a count of 1 or 0, every item is evaluated on the calling thread.
            var one = new Twice();
            Mfe(one, "1").processLeavingTail(sink = new Sink(), NewContext(config));
            Assert.Equal(seq, sink.got);
            Assert.Equal(new[] { Environment.CurrentManagedThreadId }, one.threads.Keys);
            var none = new Twice();
            Assert.Equal(seq, Longs(Mfe(none, "0").iterate(NewContext(config))));
            Assert.Equal(new[] { Environment.CurrentManagedThreadId }, none.threads.Keys);
            // A local variable in slot 0 of the caller's context is visible from the worker
            // threads, so every item yields 7.
            XPathContext c = NewContext(config);
            c.setLocalVariable(0, new Int64Value(7));
            Assert.Equal(Enumerable.Repeat(7L, 50), Longs(Mfe(new VariableReference(new LetExpression(0, null)), "4").iterate(c)));
        }

        [Fact]
        public void ThreadsValueAndActionErrors()
        {
            Configuration config = EE();
            // A non-integer count raises the exact message shown. The error from item 30 comes
            // back as the same object in both pull and push modes.
            Assert.Equal("Value of 'threads' is not an integer (abc)", Assert.Throws<XPathException>(() => Mfe(new Twice(), "abc").iterate(NewContext(config))).getMessage());
            var act = new Twice { error = new XPathException("boom", "FOER0000") };
            Assert.Same(act.error, Assert.Throws<XPathException>(() => Longs(Mfe(act, "4").iterate(NewContext(config)))));
            Assert.Same(act.error, Assert.Throws<XPathException>(() => Mfe(act, "4").processLeavingTail(new Sink(), NewContext(config))));
        }

        [Fact]
        public void ItemMappingOnThePoolKeepsOrderDropsNullsAndFails()
        {
            var factory = ((EnterpriseConfiguration)EE()).getMultithreadingFactory();
            var ids = new ConcurrentBag<int>();
            var map = new Fn { f = v => { ids.Add(Environment.CurrentManagedThreadId); return v % 5 == 0 ? null : new Int64Value(v * 2); } };
            // Multiples of 5 map to null and are dropped. The rest keep input order, and all 50
            // calls run off the test thread.
            Assert.Equal(Enumerable.Range(1, 50).Where(i => i % 5 != 0).Select(i => 2L * i), Longs(new MultithreadedItemMappingIterator(Ints(50).iterate(), map, factory)));
            Assert.Equal(50, ids.Count);
            Assert.DoesNotContain(Environment.CurrentManagedThreadId, ids);
            var err = new XPathException("bad", "FORG0001");
            var fails = new Fn { f = v => v == 20 ? throw err : new Int64Value(v) };
            // The exception thrown for item 20 reaches the consumer unchanged.
            Assert.Same(err, Assert.Throws<XPathException>(() => Longs(new MultithreadedItemMappingIterator(Ints(50).iterate(), fails, factory))));
        }

        [Fact]
        public void ControllerHandsOutThreadSafeFocusTracker()
        {
            var c = (XPathContextMinor)NewContext(EE());
            // The controller's factory with false gives a plain FocusTrackingIterator, while
            // trackFocus on this context gives the multithreaded one.
            Assert.IsType<FocusTrackingIterator>(c.getController().getFocusTrackerFactory(false).apply(Ints(1).iterate()));
            var it = Assert.IsType<MultithreadedFocusTrackingIterator>(c.trackFocus(Ints(100000).iterate()));
            var got = new ConcurrentBag<long>();
            // The barrier releases the four tasks together so they contend on next, and
            // LongRunning gives each task a thread of its own.
            var start = new Barrier(4);
            Task.WaitAll(Enumerable.Range(0, 4).Select(_ => Task.Factory.StartNew(() => { start.SignalAndWait(); for (Item i; (i = it.next()) != null;) got.Add(((IntegerValue)i).longValue()); }, TaskCreationOptions.LongRunning)).ToArray());
            // Sorting shows every item was delivered exactly once across the threads. At the end,
            // position and length are both 100000 and current is null.
            Assert.Equal(Enumerable.Range(1, 100000).Select(i => (long)i), got.OrderBy(x => x));
            Assert.Equal(100000, it.position());
            Assert.Equal(100000, it.getLength());
            Assert.Null(it.current());
        }
    }
}
