/*
 * Holds one bug report with its per-file component scores, both raw and normalized. Normalize
 * scales H, R and S by their maxima, then combines them through Composer into a final score.
 * Evaluator ranks files from Normalized, so Normalize must run before evaluation.
 */
using Amalgam.Evaluation;
using Opus.BugLocalization.Amalgam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Amalgam
{
	public class BugResults
	{
		private readonly BugReport bugReport;
		public BugReport Bug { get { return bugReport; } }
		public IDictionary<SourceFile, ComponentScores> NonNormalized { get; set; } = new Dictionary<SourceFile, ComponentScores>();
		public IDictionary<SourceFile, ComponentScores> Normalized { get; set; } = new Dictionary<SourceFile, ComponentScores>();

		public BugResults(BugReport bug)
		{
			this.bugReport = bug;
		}
		public BugResults(BugReport bug, IDictionary<SourceFile, ComponentScores> nonNormalized)
			: this(bug)
		{
			this.NonNormalized = nonNormalized;
		}

		public void Normalize(double a, double b)
		{
			// Starting at Double.MinValue lets any real score raise the max. An empty map leaves
			// the max there, so it fails the > 0 test and Normalized becomes empty.
			var maxh = Double.MinValue;
			var maxr = Double.MinValue;
			var maxs = Double.MinValue;
			//calculate max
			foreach (var score in NonNormalized.Values)
			{
				if (score.scoreH > maxh) { maxh = score.scoreH; }
				if (score.scoreR > maxr) { maxr = score.scoreR; }
				if (score.scoreS > maxs) { maxs = score.scoreS; }
			}
			//normalize
			var normalized = new Dictionary<SourceFile, ComponentScores>(NonNormalized.Count());
			foreach (var pair in NonNormalized)
			{
				// When the maximum is zero or negative the raw value is kept instead of dividing.
				// For example, S scores 2 and 4 give max 4 and become 0.5 and 1.
				var newH = (maxh>0)?pair.Value.scoreH / maxh:pair.Value.scoreH;
				var newR = (maxr>0)?pair.Value.scoreR / maxr:pair.Value.scoreR;
				var newS = (maxs>0)?pair.Value.scoreS / maxs:pair.Value.scoreS;
				var newSR = Composer.SuspSR(a, newR, newS);
				var final = Composer.SuspSRH(b, newH, newSR);
				var newScore = new ComponentScores {scoreH=newH, scoreR = newR, scoreS = newS, finalScore=final };
				normalized.Add(pair.Key, newScore);
			}
			// Normalized is replaced as a whole, not merged.
			this.Normalized = normalized;
		}
	}
}
