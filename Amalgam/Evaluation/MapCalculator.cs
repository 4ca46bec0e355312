/*
 * Computes average precision of a ranked list. Each fixed file found at rank k adds hits-so-far
 * divided by k.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Amalgam.Evaluation
{
	public class MapCalculator
	{
		public static double CalculateMAP(
			ISet<string> fixedFiles,
			IList<string> sourceFileList)
		{
			if (fixedFiles.Count() == 0)
			{
				throw new ArgumentException("Cannot calculate MAP on an empty set of fixed files.",
					"fixedFiles");
			}

			int fileNumber = 0; //number of files on the list
			int relevantFilesFound = 0;
			double precisionSum = 0;

			foreach (var file in sourceFileList)
			{
				fileNumber++;

				if (fixedFiles.Contains(file))
				{
					relevantFilesFound++;
					var precision = (double)relevantFilesFound / fileNumber;
					precisionSum = precisionSum + precision;
				}
			}
			// The sum is divided by the smaller of the fixed-set size and the list length. For
			// example, fixed {x, y} and list [x, z, y] give (1 + 2/3) / 2 ≈ 0.83.
			return precisionSum / Math.Min(fixedFiles.Count(), sourceFileList.Count);
		}
	}
}
