/*
 * Streams a square array constructor in which one operand consumes the streamed input. The adjunct
 * finds that operand's index and builds a SquareArrayFeed around it. When opened, the feed
 * evaluates the operands before that index; append gathers the streamed items; close evaluates the
 * operands after it and emits one array whose members keep operand order. For [$a, $b, child::x,
 * $d] with index 2, open fills members 0 and 1, append collects the x items, and close adds member
 * 2 and then member 3.
 */
using System;
using java.lang;
using java.util;
using net.sf.saxon.expr;
using net.sf.saxon.ma.arrays;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.value;
using com.weldelia.ee.stream;
using com.weldelia.ee.stream.feed;
using com.weldelia.ee.stream.watch;

namespace com.weldelia.ee.stream.adjunct
{
    public class ArrayBlockAdjunct : TransmissionAdjunct, FeedMaker
    {
        /// <summary>
        /// Index of the consuming operand; it is -1 until findConsumingArg has run, and its current
        /// value is passed back to that method on each call.
        /// </summary>
        private int consumingArg = -1;

        //@Override
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            // The index is also computed in makeItemFeed, so the field is set whichever of the two
            // methods is called first.
            consumingArg = StreamingAdjunct.findConsumingArg(getExpression(), consumingArg);
            return base.getWatchMaker(forGrouping);
        }

        //////////////////////////////////////////////////////////////////////////////
        // CODE ASSOCIATED WITH THE "CONSTRUCT" PROPERTY OF FEEDERS
        //////////////////////////////////////////////////////////////////////////////

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            consumingArg = StreamingAdjunct.findConsumingArg(getExpression(), consumingArg);
            return new SquareArrayFeed((SquareArrayConstructor)getExpression(), consumingArg, @out, context);
        }

        // A squareArrayFeed monitors events occurring within an array constructor.  One argument
        // of the array constructor is passed through (as a sequence), all the other arguments are eagerly
        // evaluated within the feed.
        internal class SquareArrayFeed : ItemFeed
        {
            internal int consumingArg;

            /*@Nullable*/
            internal List
            /*@Nullable*/
            members; // list of GroundedValue

            /*@Nullable*/
            internal List
            /*@Nullable*/
            consumingMember = new ArrayList(); // list of Item

            // constructor
            public SquareArrayFeed(SquareArrayConstructor s, int consumingArg, ItemFeed next, XPathContext context) : base(s, next, context)
            {
                this.consumingArg = consumingArg;
            }

            //@Override
            public override void open(Terminator terminator)
            {
                base.open(terminator);
                SquareArrayConstructor ct = (SquareArrayConstructor)getExpression();
                // Both lists are recreated on every open, so a reused feed carries no members or
                // items from an earlier pass.
                members = new ArrayList();
                consumingMember = new ArrayList();
                for (int i = 0; i < consumingArg; i++)
                {
                    List items = new ArrayList();
                    Expression nonConsumerMember = ct.getOperanda().getOperand(i).getChildExpression();
                    // ItemCollector adds each item of the operand to items; the operand is
                    // evaluated in the feed's own context before any streamed item arrives.
                    nonConsumerMember.iterate(getContext()).forEachOrFail(new ItemCollector(items));
                    members.add(SequenceExtent.makeSequenceExtent(items));
                }
            }

            //@Override
            public override void append(Item item)
            {
                consumingMember.add(item);
            }

            //@Override
            public override void close()
            {
                // The consuming member is added before the later operands are evaluated, which
                // keeps it at index consumingArg; if no item arrived, it becomes an empty-sequence
                // member.
                members.add(SequenceExtent.makeSequenceExtent(consumingMember));
                SquareArrayConstructor ct = (SquareArrayConstructor)getExpression();
                net.sf.saxon.@event.Outputter o = getNextOutputter();
                // evaluate from this point the rest
                for (int i = consumingArg + 1; i < ct.getOperanda().getNumberOfOperands(); i++)
                {
                    List items = new ArrayList();
                    Expression nonConsumerMember = ct.getOperand(i).getChildExpression();
                    nonConsumerMember.iterate(getContext()).forEachOrFail(new ItemCollector(items));
                    members.add(SequenceExtent.makeSequenceExtent(items));
                }
                // The array goes out only once all streamed input has been seen, so nothing is
                // emitted downstream before close.
                o.append(new SimpleArrayItem(members));
                o.close();
            }

            // Adds each item it receives to a list
            internal sealed class ItemCollector : ItemConsumer
            {
                private readonly List target;

                internal ItemCollector(List target)
                {
                    this.target = target;
                }

                public void accept(Item item)
                {
                    target.add(item);
                }
            }
        }
    }
}
