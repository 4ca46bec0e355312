/*
 * Turns each bug's normalized ranking into one CSV row, taking bugs in order of open date. Files
 * are ranked by final score, then by S, R and H descending, and then by path. The top ten files
 * give the hit flags and the precision value.
 */
using Amalgam;
using Opus.BugLocalization.Amalgam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Amalgam.Evaluation
{
	public class Evaluator
	{
		/// <summary>
		/// Wraps each string in double quotes followed by a space, so a and b give "a" "b" with a
		/// trailing space.
		/// </summary>
		static string ConcatenateStrings(IEnumerable<string> strings)
		{
			var builder = new StringBuilder();
			foreach (var s in strings)
			{
				builder.AppendFormat("\"{0}\" ", s);
			}
			return builder.ToString();
		}

		public IList<CsvResult> Evaluate(IEnumerable<BugResults> bugResults)
		{
			var csvResults = new List<CsvResult>(bugResults.Count());
			//process
			foreach (var bugResult in bugResults.OrderBy(r => r.Bug.OpenDate))
			{
				var csv = new CsvResult
				{
					BugNumber = bugResult.Bug.Id,
					BugOpenDate = bugResult.Bug.OpenDate,
					BugSummary = bugResult.Bug.Summary,
					BugFiles = ConcatenateStrings(bugResult.Bug.FixedFiles)
				};
				var results = bugResult.Normalized;
				var processedFiles = results.OrderByDescending(s => s.Value.finalScore)
					.ThenByDescending(s => s.Value.scoreS)
					.ThenByDescending(s => s.Value.scoreR)
					.ThenByDescending(s => s.Value.scoreH)
					.ThenBy(s => s.Key.Path)
					.Take(10)
					.Select(s => s.Key);

				csv.AmalgamFiles = ConcatenateStrings(processedFiles.Select(f => f.Path).ToArray());
				var pos = 0; //0-based
				var lowercasedFixedFiles = bugResult.Bug.FixedFiles
					.Select(f => f.ToLower());
				foreach (var file in processedFiles)
				{
					// Matching ignores case and compares each file's UnixPath with the fixed file
					// names.
					var isFixed = lowercasedFixedFiles.Contains(file.UnixPath.ToLower());
					if (pos < 1)
					{
						csv.HitAt1 = csv.HitAt1 || isFixed;
					}
					if (pos < 5)
					{
						csv.HitAt5 = csv.HitAt5 || isFixed;
					}
					csv.HitAt10 = csv.HitAt10 || isFixed;
					// The loop stops at the first fixed file, so pos holds that file's 0-based
					// rank. A hit at pos 3 sets HitAt5 and HitAt10 but not HitAt1.
					if (csv.HitAt10) { break; }
					pos++;
				}

				csv.MAP = CalculateMAP(bugResult.Bug.FixedFiles, results);
				csvResults.Add(csv);
			}

			return csvResults;
		}
		private static double CalculateMAP(
			IEnumerable<string> fixedFiles,
			IDictionary<SourceFile, ComponentScores> fileScores)
		{
			// Only fixed files ending in .cs after lowercasing count here, unlike in the hit check
			// above.
			var fixedList = new HashSet<string>(fixedFiles
				.Select(f=> f.ToLower())
				.Where(f=>f.EndsWith(".cs"))
				);
			var fileList = fileScores
				.OrderByDescending(s => s.Value.finalScore)
				.ThenByDescending(s => s.Value.scoreS)
				.ThenByDescending(s => s.Value.scoreR)
				.ThenByDescending(s => s.Value.scoreH)
				.ThenBy(s => s.Key.Path)
				.Take(10)
				.Select(s => s.Key.UnixPath.ToLower())
				.ToList();
			// A fix that changed no .cs file leaves nothing in the ranking to find.
			if (fixedList.Count == 0)
			{
				return 0;
			}
			return MapCalculator.CalculateMAP(fixedList, fileList);
		}
	}
}
