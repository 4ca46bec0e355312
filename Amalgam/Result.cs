/*
 * Pairs a source file with its H, R and S scores, the intermediate SR combination and the final
 * score.
 */
using Opus.BugLocalization.Amalgam;

namespace Amalgam
{
	public struct Result
	{
		public SourceFile sourceFile;
		public double scoreH;
		public double scoreR;
		public double scoreS;
		public double scoreSR;
		public double finalScore;

		public Result(SourceFile f, double sh, double sr, double ss, double ssr, double fs)
		{
			this.sourceFile = f;
			this.scoreH = sh;
			this.scoreR = sr;
			this.scoreS = ss;
			this.scoreSR = ssr;
			this.finalScore = fs;
		}
	}
}
