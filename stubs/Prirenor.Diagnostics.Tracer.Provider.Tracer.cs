// Stand-in for the missing product library Prirenor.Diagnostics.Tracer.Provider.Tracer: the trace
// provider, written to the process's trace listeners.
namespace Prirenor.Diagnostics.Tracer.Provider.Tracer
{
    public static partial class TraceProvider
    {
        /// <summary>Writes a trace line in a category.</summary>
        public static void Write(string category, string message)
        {
            System.Diagnostics.Trace.WriteLine(message, category);
        }
    }
}
