// Stand-in for Mono.Android (Xamarin.Android): Java.Lang (Object, Throwable and the exceptions the device throws, Class).
// Written from this project's callers.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every Android object; disposing releases nothing here.</summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        protected Object(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>A Java throwable; derives from System.Exception as in Xamarin.</summary>
    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }

        /// <summary>Wraps a .NET exception so it can be handed to Java APIs (Log).</summary>
        public static Throwable FromException(System.Exception e)
        {
            return e as Throwable ?? new Throwable(e.GetType().FullName + ": " + e.Message, e);
        }

        public override string ToString()
        {
            return InnerException != null && Message.StartsWith(InnerException.GetType().FullName, StringComparison.Ordinal)
                ? InnerException.ToString()
                : base.ToString();
        }
    }

    public class RuntimeException : Throwable
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message)
        {
        }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    /// <summary>The Java class of a .NET type.</summary>
    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }
    }
}

namespace Java.Lang.Ref
{
    /// <summary>Keeps the namespace, which the project imports, present in the assembly.</summary>
    internal static class NamespaceMarker
    {
    }
}
