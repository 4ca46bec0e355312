using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Collections.Generic;

namespace Opus.Text.TfIdf
{
    // Description: Tf-Idf calculations defined on corpora, which model
    // collections of documents, seeking semantically similar documents.
    /// <summary>
    /// A term is an arbitrary string element that occurs within a Document.
    /// A term generally is a single word in a larger body of text, or may be
    /// a phrase and is more generally any contiguous string in a document.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface IDocument
    {
        /// <summary>
        /// Maps each term to its number of occurrences in this document.
        /// </summary>
        IDictionary<string, int> Terms { get; }
        /// <summary>
        /// Total occurrences across all terms, so a term seen three times adds three.
        /// </summary>
        int TermCount { get; }
        int TermOccurrenceCount(string term);
        /// <summary>
        /// Each term once, as an immutable F# set.
        /// </summary>
        FSharpSet<string> DistinctTerms { get; }
        int DistinctTermCount { get; }
        bool Contains(string term);
    }
}
