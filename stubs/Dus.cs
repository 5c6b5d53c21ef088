// Stand-in for the maker's Ixvera.Proglibs.Dus runtime: only the members the binding calls.
using System;

namespace Ixvera.Proglibs.Dus
{
    /// <summary>
    /// A failed assertion and a fatal error both throw, with the message, on the calling thread.
    /// </summary>
    public static class Dus
    {
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Fatal(message);
            }
        }

        public static void Assert(bool condition, string message, string module, string file, int line)
        {
            Assert(condition, message);
        }

        public static void Assert(bool condition, string message, string module, string file, int line, string function)
        {
            Assert(condition, message);
        }

        public static void Fatal(string message)
        {
            throw new InvalidOperationException(message);
        }

        public static void Fatal(string message, string module, string file, int line)
        {
            Fatal(message);
        }

        public static void Fatal(string message, string module, string file, int line, string function)
        {
            Fatal(message);
        }
    }
}
