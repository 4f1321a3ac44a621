// Stand-in for the platform's tracing library: writes to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace welvitec.Common.Diagnostics
{
    public enum EntryType
    {
        Information,
        Internal
    }

    public static class Tracer
    {
        public static void TraceMessage(string message, EntryType type)
        {
            Trace.WriteLine(message, type.ToString());
        }

        public static void TraceMessage(string format, params object[] args)
        {
            Trace.TraceInformation(format, args);
        }

        public static void TraceException(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }

        public static void TraceException(string message, Exception exception)
        {
            Trace.TraceError(message + Environment.NewLine + exception);
        }
    }
}
