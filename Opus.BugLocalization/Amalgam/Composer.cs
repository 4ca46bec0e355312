using Microsoft.FSharp.Core;

namespace Opus.BugLocalization.Amalgam
{
    /// <summary>
    /// Blends the three scores: H weighs b, R a·(1−b) and S (1−a)·(1−b).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Composer
    {
        public static double SuspSR(double a, double r, double s)
        {
            return a * r + (1.0 - a) * s;
        }

        public static double SuspSRH(double b, double h, double sr)
        {
            return b * h + (1.0 - b) * sr;
        }
    }
}
