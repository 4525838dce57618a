/*
 * Formats every SDK log line as "[component] LEVEL message" and routes it to Unity's log by
 * severity. Debug and Info both go to Debug.Log and differ only in their tag.
 */
namespace CaldaNix.Internal
{
    /// <summary>
    /// Writes the SDK's log lines through Unity's log, each prefixed with ComponentName.
    /// </summary>
    internal static class OrangeLog
    {
        /// <summary>
        /// Static and shared by every caller; while it is null, string.Format leaves the brackets
        /// empty, as in "[] INFO ready".
        /// </summary>
        public static string ComponentName { get; set; }

        public static void Debug(string message)
        {
            UnityEngine.Debug.Log(Line("DEBUG", message));
        }

        public static void Info(string message)
        {
            UnityEngine.Debug.Log(Line("INFO", message));
        }

        public static void Warn(string message)
        {
            UnityEngine.Debug.LogWarning(Line("WARN", message));
        }

        public static void Error(string message)
        {
            UnityEngine.Debug.LogError(Line("ERROR", message));
        }

        private static string Line(string level, string message)
        {
            // With ComponentName "Auth", Info("ready") produces "[Auth] INFO ready".
            return string.Format("[{0}] {1} {2}", ComponentName, level, message);
        }
    }
}
