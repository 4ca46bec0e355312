/*
 * Two helper closures: one adds term counts into a shared dictionary, and the other keeps only C#
 * source file names.
 */
using System;
using System.Collections.Generic;
using Opus.BugLocalization.Amalgam;
using Opus.BugLocalization.Functions;
namespace Opus.BugLocalization.Functions
{
    static class TermAggregation
    {
        [Serializable]
        internal class TermCountAccumulator : Microsoft.FSharp.Core.FSharpFunc<KeyValuePair<string, int>, Microsoft.FSharp.Core.Unit>
        {
            public Dictionary<string, int> allTerms;
            internal TermCountAccumulator(Dictionary<string, int> allTerms)
            {
                this.allTerms = allTerms;
            }
            /// <summary>
            /// Counts for a key already present are added, so feeding {"a":2} then {"a":3} leaves
            /// 5; Unit is returned as null.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(KeyValuePair<string, int> summaryItem)
            {
                string key = summaryItem.Key;
                int value = summaryItem.Value;
                if (allTerms.ContainsKey(key))
                {
                    allTerms[key] = ((allTerms[key] + value));
                    return null;
                }
                else
                {
                    allTerms[key] = (value);
                    return null;
                }
            }
        }
    }

    internal static class SourceFileSelection
    {
        [Serializable]
        internal sealed class CSharpFileFilter
        {
            public CSharpFileFilter()
            {
            }

            internal bool Invoke(string arg)
            {
                // Null, empty and whitespace-only names are rejected before ToLower, which would
                // throw on null.
                if (string.IsNullOrWhiteSpace(arg))
                {
                    return false;
                }
                // The suffix test ignores case: "Main.CS" passes, while "Main.csx" and
                // "Main.cs.bak" do not.
                return arg.ToLower().EndsWith(".cs");
            }
        }
    }
}
