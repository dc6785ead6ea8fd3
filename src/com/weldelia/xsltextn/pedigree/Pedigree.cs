using net.sf.saxon.ma.arrays;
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

        // A map or array found in a container comes out carrying where it was found; other values as they are.
        public static Sequence found(Sequence value, Item container, int index, AtomicValue key)
        {
            return value is MapItem map ? new PedigreeMapItem(map, new Pedigree(container, index, key))
                : value is ArrayItem array ? new PedigreeArrayItem(array, new Pedigree(container, index, key)) : value;
        }
    }

    public interface PedigreeValue
    {
        Pedigree getPedigree();
    }

    // A map that remembers where it was found; the maps and arrays it holds come out of a lookup carrying
    // it as their container and the key they were found under.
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
            return Pedigree.found(this.baseMap.get(key), this, -1, key);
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

    // An array that remembers where it was found; its maps and arrays carry it and their zero-based index.
    public class PedigreeArrayItem : ArrayItem, PedigreeValue
    {
        private readonly ArrayItem baseArray;
        private readonly Pedigree pedigree;

        public PedigreeArrayItem(ArrayItem baseArray, Pedigree pedigree)
        {
            this.baseArray = baseArray;
            this.pedigree = pedigree;
        }

        public virtual Pedigree getPedigree()
        {
            return this.pedigree;
        }

        public virtual GroundedValue get(int i)
        {
            return (GroundedValue)Pedigree.found(this.baseArray.get(i), this, i, null);
        }

        public virtual int arrayLength()
        {
            return this.baseArray.arrayLength();
        }
    }
}
