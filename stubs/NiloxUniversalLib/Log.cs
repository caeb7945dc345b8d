// Replaces the maker's library NiloxUniversalLib (not served by any registry); written from its callers in IxsaTra.
using System;

namespace NiloxUniversalLib.Logging
{
    /// <summary>
    /// Writes each message as one console line tagged with its level
    /// </summary>
    public static class Log
    {
        public static void Info(string message) { write("INFO", message); }
        public static void Warning(string message) { write("WARNING", message); }
        public static void Error(string message) { write("ERROR", message); }
        public static void File(string message) { write("FILE", message); }
        public static void Debug(string message) { write("DEBUG", message); }

        private static void write(string level, string message)
        {
            Console.WriteLine("[" + level + "] " + message);
        }
    }
}
