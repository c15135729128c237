// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Binding): MvxBindingMode and MvxBindingTrace. Written from this project's callers.
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;

namespace Cirrious.MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        TwoWay = 1,
        OneWay = 2
    }

    /// <summary>
    /// Binding diagnostics: sent to the registered IMvxTrace; warnings and errors also go to stderr,
    /// since a layout mistake would otherwise pass unseen.
    /// </summary>
    public static class MvxBindingTrace
    {
        private const string Tag = "MvxBind";

        public static void Trace(MvxTraceLevel level, string message, params object[] args)
        {
            if (Mvx.TryResolve<IMvxTrace>(out var trace) && trace != null)
            {
                trace.Trace(level, Tag, message, args);
            }

            if (level != MvxTraceLevel.Diagnostic)
            {
                Console.Error.WriteLine(Tag + " " + level + ": " + (args == null || args.Length == 0 ? message : string.Format(message, args)));
            }
        }
    }
}
