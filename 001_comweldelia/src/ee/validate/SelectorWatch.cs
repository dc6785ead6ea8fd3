using net.sf.saxon.om;
using net.sf.saxon.s9api;

namespace com.weldelia.ee.validate;

// Gathers the rows of an identity constraint: one row for each node its selector selects, one column for each field.
public class SelectorWatch
{
    public virtual void addFieldValue(AtomicSequence[] row, int column, AtomicSequence value, bool nillable, Location location) => row[column] = value;
}
