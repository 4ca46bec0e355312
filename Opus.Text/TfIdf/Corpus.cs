using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opus.Text.TfIdf
{
    /// <summary>
    /// A fixed collection of documents, with the number of documents that hold each term.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class Corpus : ICorpus
    {
        private readonly List<IDocument> documents;
        private readonly Dictionary<string, int> documentFrequencies = new Dictionary<string, int>();

        public Corpus(IEnumerable<IDocument> documents)
        {
            this.documents = documents.ToList();
            foreach (var term in this.documents.SelectMany(d => d.Terms.Keys))
            {
                documentFrequencies[term] = NumberOfDocumentsContaining(term) + 1;
            }
        }

        public FSharpSet<string> DistinctTerms { get { return new FSharpSet<string>(documentFrequencies.Keys); } }
        public int DistinctTermCount { get { return documentFrequencies.Count; } }
        public bool Contains(IDocument document)
        {
            return documents.Contains(document);
        }
        public int DocumentCount { get { return documents.Count; } }
        public int NumberOfDocumentsContaining(string term)
        {
            return documentFrequencies.TryGetValue(term, out int count) ? count : 0;
        }

        /// <summary>
        /// Cosine of the two documents' tf-idf vectors; 0 when either vector is empty or zero.
        /// </summary>
        public double Similarity(IDocument lhs, IDocument rhs)
        {
            var left = TfIdf(lhs);
            var right = TfIdf(rhs);
            double dot = left.Where(l => right.ContainsKey(l.Key)).Sum(l => l.Value * right[l.Key]);
            double norms = Math.Sqrt(left.Values.Sum(v => v * v)) * Math.Sqrt(right.Values.Sum(v => v * v));
            return norms > 0 ? dot / norms : 0.0;
        }

        /// <summary>
        /// tf = occurrences / TermCount; idf = ln((1 + DocumentCount) / (1 + documents holding the
        /// term)) + 1, so a term that no document of the corpus holds still weighs.
        /// </summary>
        private Dictionary<string, double> TfIdf(IDocument document)
        {
            var weights = new Dictionary<string, double>();
            if (document.TermCount == 0)
            {
                return weights;
            }
            foreach (var term in document.Terms)
            {
                double idf = Math.Log((1.0 + DocumentCount) / (1.0 + NumberOfDocumentsContaining(term.Key))) + 1.0;
                weights[term.Key] = (double)term.Value / document.TermCount * idf;
            }
            return weights;
        }
    }
}
