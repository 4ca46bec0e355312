/*
 * One output row per bug: its identity, its files, the top-ranked files, hit flags and precision.
 */
using System;

namespace Amalgam.Evaluation
{
	public struct CsvResult
	{
		public int BugNumber;
		public DateTime BugOpenDate;
		public string BugSummary;
		public string BugFiles;
		public string AmalgamFiles;
		public bool HitAt1;
		public bool HitAt5;
		public bool HitAt10;
		public double MAP;
	}
}
