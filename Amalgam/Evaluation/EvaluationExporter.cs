/*
 * Writes evaluation results to a semicolon-separated file, replacing any existing file: one row
 * per result, then a row counting hits at 1, 5 and 10, then a row giving those counts as
 * percentages along with the average MAP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Amalgam.Evaluation
{
	public class EvaluationExporter
	{
		public void SaveToCsvFile(string fileName, IList<CsvResult> results)
		{
			using (var writer = new StreamWriter(fileName, append: false))
			{
				writer.WriteLine("Bug number;Bug open date;Bug summary;Bug files;Amalgam files;Hit@1;Hit@5;Hit@10;MAP");
				foreach (var result in results)
				{
					// The summary is wrapped in quotes with inner quotes doubled, so semicolons
					// inside it stay in one column; a null summary gives an empty quoted field.
					writer.WriteLine(
						"{0};{1};{2};{3};{4};{5};{6};{7};{8:F3}",
						result.BugNumber,
						result.BugOpenDate,
						String.Format("\"{0}\"", result.BugSummary?.Replace("\"", "\"\"")),
						result.BugFiles,
						result.AmalgamFiles,
						result.HitAt1,
						result.HitAt5,
						result.HitAt10,
						result.MAP
						);
				}

				var bugCount = results.Count;
				var hitAt1number = results.Count(r => r.HitAt1);
				var hitAt5number = results.Count(r => r.HitAt5);
				var hitAt10number = results.Count(r => r.HitAt10);
				// The totals row leaves the MAP column empty.
				writer.WriteLine("Total;;;;;{0};{1};{2};", hitAt1number, hitAt5number, hitAt10number);
				var averageMAP = results.Average(r => r.MAP);
				// Integer division truncates: 2 hits of 3 bugs gives 66, not 67. An empty list
				// divides by zero here, and Average above throws first.
				writer.WriteLine("%;;;;;{0};{1};{2};{3:F3}", 
					hitAt1number * 100 / bugCount,
					hitAt5number * 100 / bugCount,
					hitAt10number * 100 / bugCount,
					averageMAP
					);
			}
		}
	}
}
