// Stand-in for the host program's logger (EasyDocumentCreator.SNS.Logger.LOG). It writes to
// System.Diagnostics.Trace; under Mono, MONO_TRACE_LISTENER=Console.Error shows the lines.
using System.Diagnostics;

namespace EasyDocumentCreator.SNS.Logger
{
    public static class LOG
    {
        public static void MethodEntry(string function)
        {
            Trace.WriteLine("> " + function);
        }

        public static void MethodEntry(string function, string format, params object[] args)
        {
            Trace.WriteLine("> " + function + " " + string.Format(format, args));
        }

        public static void MethodExit(string function)
        {
            Trace.WriteLine("< " + function);
        }

        public static void MethodExit(string function, string format, params object[] args)
        {
            Trace.WriteLine("< " + function + " " + string.Format(format, args));
        }

        public static void Debug(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args));
        }
    }
}
