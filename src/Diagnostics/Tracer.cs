using System;
using System.Diagnostics;

namespace ObveLor.Core.Diagnostics
{
    /// <summary>
    /// Writes the trace messages of one source to the process's trace listeners
    /// </summary>
    public class Tracer
    {
        // The name of the source, written before each message
        private readonly string m_source;

        /// <summary>
        /// Creates a tracer for <paramref name="source"/>
        /// </summary>
        private Tracer(string source)
        {
            this.m_source = source;
        }

        /// <summary>
        /// Gets the tracer for the type <paramref name="source"/>
        /// </summary>
        public static Tracer GetTracer(Type source)
        {
            return new Tracer(source.FullName);
        }

        /// <summary>
        /// Traces an error; a message given with no arguments is written as it is
        /// </summary>
        public void TraceError(string format, params object[] args)
        {
            Trace.TraceError("{0}: {1}", this.m_source, args == null || args.Length == 0 ? format : String.Format(format, args));
        }
    }
}
