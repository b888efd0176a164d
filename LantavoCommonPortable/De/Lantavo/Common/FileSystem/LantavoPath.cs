namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// Splits the paths the client shows (drive paths, UNC paths, mailbox paths) the same way on every
    /// system: both '\' and '/' separate, a drive ("C:") or a UNC share ("\\server\share") is the root.
    /// Null and malformed paths are answered, not thrown on.
    /// </summary>
    public static class LantavoPath
    {
        /// <summary>
        /// The directory part of <paramref name="path"/>: "C:\a\b.txt" gives "C:\a", "C:\a.txt" gives "C:\",
        /// "a.txt" gives "". A root ("C:\", "\\server\share") and a null or blank path give null.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var rootLength = GetRootLength(path);
            var end = path.Length;
            if (end <= rootLength)
            {
                return null;
            }

            while (end > rootLength && !IsSeparator(path[--end]))
            {
            }

            // "C:\a\\b" gives "C:\a": separators in a row count as one
            while (end > rootLength && IsSeparator(path[end - 1]))
            {
                end--;
            }

            return path.Substring(0, end);
        }

        /// <summary>
        /// The part of <paramref name="path"/> after its last separator (or after "C:"): "C:\a\b.txt" gives
        /// "b.txt", "C:\a\" gives "". Null stays null.
        /// </summary>
        public static string GetFileName(string path)
        {
            if (path == null)
            {
                return null;
            }

            var start = path.Length;
            while (start > 0 && !IsSeparator(path[start - 1]) && !(start - 1 == 1 && path[1] == ':'))
            {
                start--;
            }

            return path.Substring(start);
        }

        private static bool IsSeparator(char c) => c == '\\' || c == '/';

        /// <summary>Length of the root: "C:\" 3, "C:" 2, "\\server\share" up to the end of the share name, "\" 1, else 0.</summary>
        private static int GetRootLength(string path)
        {
            if (path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]))
            {
                return path.Length >= 3 && IsSeparator(path[2]) ? 3 : 2;
            }

            if (path.Length >= 2 && IsSeparator(path[0]) && IsSeparator(path[1]))
            {
                // \\server\share: the server and the share name belong to the root
                var index = 2;
                while (index < path.Length && !IsSeparator(path[index]))
                {
                    index++;
                }

                index++;
                while (index < path.Length && !IsSeparator(path[index]))
                {
                    index++;
                }

                return System.Math.Min(index, path.Length);
            }

            return path.Length >= 1 && IsSeparator(path[0]) ? 1 : 0;
        }
    }
}
