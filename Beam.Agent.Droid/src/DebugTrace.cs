/*
 * Implements the MvvmCross trace interface with overloads that write nothing, so framework trace
 * calls routed here produce no output.
 */
using System;
using Cirrious.CrossCore.Platform;

namespace Beam.Agent.Droid
{
    /// <summary>
    /// Setup.CreateDebugTrace returns a new instance of this class as the framework's debug trace.
    /// </summary>
    public class DebugTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            try
            {
            }
            catch (FormatException)
            {
                Trace(MvxTraceLevel.Error, tag, "Exception during trace of {0} {1}", level, message);
            }
        }
    }
}
