/*
 * Shortens a commit SHA to its first seven characters, as used by Commit.ShortId and error
 * messages.
 */
using System;

namespace Opus.GitHub.Serialization
{
    public static class ShaExtension
    {
        public const int ShortCommitIdLength = 7;

        public static string Abbreviate(this string sha)
        {
            if (sha == null)
            {
                throw new ArgumentNullException(nameof(sha), $"Argument \"{nameof(sha)}\" cannot be null.");
            }

            // Substring throws ArgumentOutOfRangeException for strings shorter than seven
            // characters.
            return sha.Substring(0, ShortCommitIdLength);
        }
    }
}
