/*
 * Holds a named document as a map from term to occurrence count, with the total occurrence count
 * summed once at construction. The occurrence, distinct-term and containment queries all read that
 * same dictionary.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Collections.Generic;
using System.Linq;

namespace Opus.Text.TfIdf
{
    /// <summary>
    /// A named document built from its terms and their numbers of occurrences.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class Document : IDocument
    {
        /// <summary>
        /// Sum of all occurrence counts, e.g. {a:2, b:3} gives 5.
        /// </summary>
        private readonly int termCount;

        public Document(string name, IDictionary<string, int> terms)
        {
            this.Name = name;
            this.Terms = terms;
            this.termCount = terms.Values.Sum();
        }

        public string Name { get; }
        public IDictionary<string, int> Terms { get; }
        public int TermCount { get { return termCount; } }
        public int TermOccurrenceCount(string term)
        {
            // A term not in the document counts as 0 instead of throwing.
            return Terms.TryGetValue(term, out int count) ? count : 0;
        }
        /// <summary>
        /// Builds a new set from the keys on every access.
        /// </summary>
        public FSharpSet<string> DistinctTerms { get { return new FSharpSet<string>(Terms.Keys); } }
        /// <summary>
        /// Counts distinct keys, unlike TermCount, which sums occurrences.
        /// </summary>
        public int DistinctTermCount { get { return Terms.Count; } }
        public bool Contains(string term)
        {
            return Terms.ContainsKey(term);
        }
    }
}
