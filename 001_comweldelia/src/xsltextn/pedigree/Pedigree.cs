using net.sf.saxon.ma.map;
using net.sf.saxon.om;
using net.sf.saxon.value;

namespace com.weldelia.xsltextn.pedigree
{
    // Where a value was found: its container (a map or array), its zero-based index in an array (-1 if
    // none) and its key in a map (null if none).
    public class Pedigree
    {
        private readonly Item container;
        private readonly int index;
        private readonly AtomicValue key;

        public Pedigree(Item container, int index, AtomicValue key)
        {
            this.container = container;
            this.index = index;
            this.key = key;
        }

        public virtual Item getContainer()
        {
            return this.container;
        }

        public virtual int getIndex()
        {
            return this.index;
        }

        public virtual AtomicValue getKey()
        {
            return this.key;
        }
    }

    public interface PedigreeValue
    {
        Pedigree getPedigree();
    }

    // A map that remembers where it was found; the maps it holds come out of a lookup carrying it as
    // their container and the key they were found under.
    public class PedigreeMapItem : MapItem, PedigreeValue
    {
        private readonly MapItem baseMap;
        private readonly Pedigree pedigree;

        public PedigreeMapItem(MapItem baseMap, Pedigree pedigree)
        {
            this.baseMap = baseMap;
            this.pedigree = pedigree;
        }

        public virtual Pedigree getPedigree()
        {
            return this.pedigree;
        }

        public virtual Sequence get(AtomicValue key)
        {
            Sequence value = this.baseMap.get(key);
            return value is MapItem map ? new PedigreeMapItem(map, new Pedigree(this, -1, key)) : value;
        }

        public virtual int size()
        {
            return this.baseMap.size();
        }

        public virtual SequenceIterator keys()
        {
            return this.baseMap.keys();
        }
    }
}
