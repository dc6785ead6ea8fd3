// Stand-in for java.util: the Java collections, as thin layers over System.Collections.Generic.
using System.Collections.Generic;
using System.Linq;

namespace java.util
{
    public interface Iterator
    {
        bool hasNext();
        object next();
    }

    public interface Collection : java.lang.Iterable
    {
        Iterator iterator();
        int size();
    }

    public interface Set : Collection
    {
        bool add(object o);
        bool contains(object o);
        bool remove(object o);
    }

    public interface List : Collection
    {
        bool add(object o);
        object get(int index);
        bool isEmpty();
    }

    public interface Map
    {
        object put(object key, object value);
        object get(object key);
        object remove(object key);
        Set keySet();
        Set entrySet();
        Collection values();
        int size();

        public interface Entry
        {
            object getKey();
            object getValue();
        }
    }

    internal sealed class IteratorImpl : Iterator
    {
        private readonly IEnumerator<object> e;
        private bool ahead;
        internal IteratorImpl(IEnumerable<object> items) { e = items.GetEnumerator(); }
        public bool hasNext() => ahead || (ahead = e.MoveNext());
        public object next()
        {
            // Java throws NoSuchElementException here; this throws InvalidOperationException.
            if (!hasNext()) throw new System.InvalidOperationException("no more elements");
            ahead = false;
            return e.Current;
        }
    }

    public class ArrayList : List
    {
        internal readonly List<object> items = new List<object>();
        public ArrayList() { }
        public bool add(object o) { items.Add(o); return true; }
        public object get(int index) => items[index];
        public bool isEmpty() => items.Count == 0;
        public int size() => items.Count;
        public Iterator iterator() => new IteratorImpl(items);
    }

    public static class Collections
    {
        /// <summary>
        /// A new mutable map on each call; Java returns a shared immutable one that rejects put.
        /// </summary>
        public static Map emptyMap() => new HashMap();
    }

    public class HashSet : Set
    {
        /// <summary>
        /// A list, so lookups are linear and iteration keeps insertion order, unlike Java's hash
        /// order.
        /// </summary>
        private readonly List<object> order = new List<object>();
        public HashSet() { }
        public HashSet(int capacity) { }
        public bool add(object o) { if (order.Contains(o)) return false; order.Add(o); return true; }
        public bool contains(object o) => order.Contains(o);
        public bool remove(object o) => order.Remove(o);
        public int size() => order.Count;
        public Iterator iterator() => new IteratorImpl(order.ToList());
    }

    public class EnumSet : HashSet { }

    public class HashMap : Map
    {
        private readonly Dictionary<object, object> map = new Dictionary<object, object>();
        public HashMap() { }
        public HashMap(int capacity) { }
        public object put(object key, object value)
        {
            // A null key makes Dictionary throw ArgumentNullException; Java's HashMap accepts one
            // null key.
            map.TryGetValue(key, out object old);
            map[key] = value;
            return old;
        }
        public object get(object key) => key != null && map.TryGetValue(key, out object v) ? v : null;
        public object remove(object key)
        {
            map.Remove(key, out object old);
            return old;
        }
        public int size() => map.Count;
        public Set keySet() => toSet(map.Keys);
        public Set entrySet() => toSet(map.Select(p => (object)new MapEntry(p.Key, p.Value)));
        public Collection values()
        {
            var list = new ArrayList();
            list.items.AddRange(map.Values);
            return list;
        }
        private static Set toSet(IEnumerable<object> items)
        {
            var set = new HashSet();
            foreach (var o in items) set.add(o);
            return set;
        }
    }

    public class Properties : HashMap
    {
        /// <summary>
        /// A non-string value throws InvalidCastException here; Java's getProperty returns null for
        /// it.
        /// </summary>
        public string getProperty(string key) => (string)get(key);
        public object setProperty(string key, string value) => put(key, value);
    }

    internal sealed class MapEntry : Map.Entry
    {
        private readonly object key, value;
        internal MapEntry(object key, object value) { this.key = key; this.value = value; }
        public object getKey() => key;
        public object getValue() => value;
    }

    public static class Arrays
    {
        public static object[] copyOfRange(object[] original, int from, int to)
        {
            var copy = (object[])System.Array.CreateInstance(original.GetType().GetElementType(), to - from);
            System.Array.Copy(original, from, copy, 0, System.Math.Min(to, original.Length) - from);
            return copy;
        }
    }
}
