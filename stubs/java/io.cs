// Stand-in for java.io: character readers over System.IO.
namespace java.io
{
    public abstract class Reader
    {
        internal System.IO.TextReader inner;
    }

    public class StringReader : Reader
    {
        public StringReader(string s) { inner = new System.IO.StringReader(s); }
    }

    public class BufferedReader : Reader
    {
        /// <summary>
        /// Shares the inner TextReader and, unlike Java, buffers nothing.
        /// </summary>
        public BufferedReader(Reader reader) { inner = reader.inner; }
    }

    public class IOException : java.lang.Exception { public IOException(string message) : base(message) { } }
}
