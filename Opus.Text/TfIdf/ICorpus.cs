using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Opus.Text.TfIdf
{
    // Description: Tf-Idf calculations defined on corpora, which model
    // collections of documents, seeking semantically similar documents.
    /// <summary>
    /// A collection of documents
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ICorpus
    {
        /// <summary>
        /// Terms that occur in at least one document of the corpus, held as an immutable F# set.
        /// </summary>
        FSharpSet<string> DistinctTerms { get; }
        int DistinctTermCount { get; }
        bool Contains(IDocument document);
        int DocumentCount { get; }
        /// <summary>
        /// Document frequency of the term, the count that the Idf weighting uses.
        /// </summary>
        int NumberOfDocumentsContaining(string term);
        double Similarity(IDocument lhs, IDocument rhs);
    }
}
