// Stand-in for the maker's shared library (namespace EVBERO.Diagnostics.Serilog), written from its callers.
namespace EVBERO.Diagnostics.Serilog
{
    public static class ApplicationLog
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
