// Stand-in for Mono.Android (Xamarin.Android): Java.IO (File, IOException, Reader, InputStreamReader, BufferedReader,
// OutputStream, ByteArrayOutputStream) and Java.Util.UUID, over System.IO. Written from this project's callers.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Java.IO
{
    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message) : base(message)
        {
        }
    }

    /// <summary>Thrown when a content URI or file has nothing to open.</summary>
    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string pathname)
        {
            _path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);

        public override string ToString()
        {
            return _path;
        }
    }

    /// <summary>A character reader; the stand-in keeps a .NET TextReader underneath.</summary>
    public abstract class Reader : Java.Lang.Object
    {
        internal Reader(TextReader textReader)
        {
            TextReader = textReader;
        }

        internal TextReader TextReader { get; }

        public override void Dispose()
        {
            TextReader.Dispose();
            base.Dispose();
        }
    }

    public class InputStreamReader : Reader
    {
        public InputStreamReader(Stream @in, string charsetName) : base(new StreamReader(@in, GetEncoding(charsetName)))
        {
        }

        private static Encoding GetEncoding(string charsetName)
        {
            try
            {
                return Encoding.GetEncoding(charsetName);
            }
            catch (ArgumentException)
            {
                throw new IOException("Unsupported encoding: " + charsetName);
            }
        }
    }

    public class BufferedReader : Reader
    {
        public BufferedReader(Reader @in) : base(@in.TextReader)
        {
        }

        /// <summary>Next line without its terminator ("\n", "\r" or "\r\n"); null at the end.</summary>
        public string ReadLine()
        {
            try
            {
                return TextReader.ReadLine();
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message);
            }
        }
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        internal abstract void Write(byte[] b, int off, int len);

        public Task WriteAsync(byte[] b, int off, int len)
        {
            Write(b, off, len);
            return Task.CompletedTask;
        }
    }

    public class ByteArrayOutputStream : OutputStream
    {
        private readonly MemoryStream _buffer = new MemoryStream();

        internal override void Write(byte[] b, int off, int len)
        {
            lock (_buffer)
            {
                _buffer.Write(b, off, len);
            }
        }

        public byte[] ToByteArray()
        {
            lock (_buffer)
            {
                return _buffer.ToArray();
            }
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        /// <summary>Parses the standard 8-4-4-4-12 hex form.</summary>
        public static UUID FromString(string name)
        {
            if (name == null || !Guid.TryParseExact(name, "D", out var value))
            {
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            }

            return new UUID(value);
        }

        public override string ToString()
        {
            return _value.ToString("D");
        }

        public override bool Equals(object obj)
        {
            return obj is UUID other && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }
    }
}
