/*
 * Decides whether a file name denotes C# source with a case-insensitive suffix test.
 * Commit.ModifiesCSharpFile uses it.
 */
using System;

namespace Opus.GitHub.Serialization
{
    public static class FileNameExtension
    {
        public const string CSharpExtension = ".cs";

        public static bool IsCSharpFile(this string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName), $"Argument \"{nameof(fileName)}\" cannot be null.");
            }

            // ToLower uses the current culture. "Program.CS" matches, while "cs" alone does not
            // because the dot is required.
            return fileName.ToLower().EndsWith(CSharpExtension);
        }
    }
}
