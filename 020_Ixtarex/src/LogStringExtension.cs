/*
 * Strips a path down to its last segment, with or without the extension, as Log uses to shorten
 * caller file paths in messages.
 */
using System.IO;

namespace Ixtarex {
    public static class LogStringExtension {
        public static char[] DirectorySeparators = { Path.PathSeparator, '/', '\\', ';' };
        public static char ExtensionSeparators = '.';

        public static string GetFilenameWithExtension(this string filePath) {
            if (string.IsNullOrEmpty(filePath)) {
                return filePath;
            }

            // Cuts after the last of any listed separator, so "src/Logs/ConsoleLogger.cs" gives
            // "ConsoleLogger.cs"; with no separator the string comes back whole.
            int index = filePath.LastIndexOfAny(DirectorySeparators);

            if (index >= 0) // platform path
                return filePath.Substring(index + 1);

            return filePath;
        }

        public static string GetFilenameWithoutExtension(this string filePath) {
            if (string.IsNullOrEmpty(filePath)) {
                return filePath;
            }

            filePath = filePath.GetFilenameWithExtension();

            // Only the last dot counts: "Log.cs" gives "Log", "a.b.cs" gives "a.b"; a name with no
            // dot is returned unchanged.
            int index = filePath.LastIndexOf(ExtensionSeparators);

            if (index >= 0) // file
                return filePath.Remove(index);

            return filePath;
        }
    }
}
