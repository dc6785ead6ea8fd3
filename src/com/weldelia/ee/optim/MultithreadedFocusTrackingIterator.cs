/*
 * Wraps a focus-tracking iterator so that every overridden member runs under a lock on the wrapper
 * instance. Several threads can then read or advance one shared focus without interleaving. The
 * lock is reentrant, so a synchronized member can call another one on the same instance.
 */
using System.Runtime.CompilerServices;
using net.sf.saxon.om;
using net.sf.saxon.pattern;

namespace com.weldelia.ee.optim;

public class MultithreadedFocusTrackingIterator : FocusTrackingIterator
{
	public MultithreadedFocusTrackingIterator(SequenceIterator @base)
		: base(@base)
	{
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override SequenceIterator getUnderlyingIterator()
	{
		return base.getUnderlyingIterator();
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override Item next()
	{
		return base.next();
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override Item current()
	{
		return base.current();
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override int position()
	{
		return base.position();
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override int getLength()
	{
		return base.getLength();
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override bool hasNext()
	{
		return base.hasNext();
	}

	/// <summary>
	/// Passes the wrapper itself rather than the underlying iterator, and holds the lock for the
	/// whole call, so no other thread can advance the iterator part-way through.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public override GroundedValue materialize()
	{
		return SequenceTool.toGroundedValue(this);
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override GroundedValue getResidue()
	{
		return base.getResidue();
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override void close()
	{
		base.close();
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override java.util.EnumSet getProperties()
	{
		return base.getProperties();
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public override int getSiblingPosition(NodeInfo node, NodeTest nodeTest, int max)
	{
		return base.getSiblingPosition(node, nodeTest, max);
	}
}
