/*
 * Per-file H, R and S scores plus their combined final score.
 */
namespace Amalgam
{
	public struct ComponentScores
    {
		public double scoreH;
		public double scoreR;
		public double scoreS;
		public double finalScore;
    }
}
