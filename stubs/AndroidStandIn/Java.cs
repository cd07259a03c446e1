// Stand-in for the Java classes of Android's runtime that the library calls: the base object of
// every Android class with its Dispose pattern, boxed integers, files and Java's exceptions.
namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public sealed class Integer : Object
    {
        readonly int _value;

        Integer(int value) => _value = value;

        public static Integer ValueOf(int i) => new(i);

        public int IntValue() => _value;
    }

    public class IllegalStateException(string message) : System.Exception(message);

    public class IllegalArgumentException(string message) : System.Exception(message);
}

namespace Java.IO
{
    public class File(string pathname) : Java.Lang.Object
    {
        public string AbsolutePath => Path.GetFullPath(pathname);
    }
}
