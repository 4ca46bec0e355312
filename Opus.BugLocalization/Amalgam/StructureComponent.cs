/*
 * Scores how well a source file's structural parts match a bug report. The constructor splits all
 * given files into parts with a DocumentSplitter set to the chosen constructs and mode, and puts
 * those parts into one Corpus. It also keeps one weight for each part position. scoreFor then
 * splits a single file with the same splitter and measures each part against the bug's terms
 * within that corpus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Opus.BugLocalization.Functions;
using Opus.Text.TfIdf;

namespace Opus.BugLocalization.Amalgam
{
    /// <summary>
    /// These are plain numbered modes, not flags: 1 to 12 follow ConstructType's construct order,
    /// and All is another name for Complete.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum StructuralSimilarityCalculationMode
    {
        Default = 0,
        Complete = 100,
        Mixed = 200,
        ClassNames = 1,
        Comments = 2,
        EnumNames = 3,
        FieldNames = 4,
        InterfaceNames = 5,
        MethodNames = 6,
        NamespaceNames = 7,
        ParameterNames = 8,
        PropertyNames = 9,
        StringLiterals = 10,
        StructNames = 11,
        VariableNames = 12,
        All = Complete,
        Separate = 300,
        Expanded = 400,
    }

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public class StructureComponent
    {
        internal DocumentSplitter documentSplitter;
        internal Corpus corpus;
        internal FSharpList<double> partWeights;

        /// <summary>
        /// An empty list of part weights gives every part the weight 1.0.
        /// </summary>
        public StructureComponent(IEnumerable<SourceFile> files, ConstructType constructs, bool mixedMode, IList<double> partWeights)
        {
            this.documentSplitter = new DocumentSplitter { selectedConstructs = constructs, isMixedMode = mixedMode };
            // AppendPartsFunction holds this instance, so documentSplitter must be set before the
            // fold runs; the fold starts from an empty sequence.
            IEnumerable<IDocument> parts = SeqModule.Fold<SourceFile, IEnumerable<IDocument>>(new SequenceClosures.AppendPartsFunction { structureComponent = this }, SeqModule.Empty<IDocument>(), files);
            this.corpus = new Corpus(parts);
            this.partWeights = partWeights.Count == 0
                ? ListModule.OfSeq<double>(new SequenceClosures.RangeWeightSequence(0, null, 0, 0.0))
                : ListModule.OfSeq<double>(partWeights);
        }

        /// <summary>
        /// Each part of the file, paired with its weight by position, adds weight × (its similarity
        /// to the bug's summary + its similarity to the bug's description).
        /// </summary>
        public double scoreFor(SourceFile file, BugReport bug)
        {
            // Zip stops at the shorter sequence, so parts beyond the last weight add nothing, and
            // a file with no parts scores 0.
            IEnumerable<Tuple<IDocument, double>> weightedParts = SeqModule.Zip<IDocument, double>(this.documentSplitter.partsFromFile(file), this.partWeights);
            return Enumerable.Sum<Tuple<IDocument, double>>(weightedParts, p => p.Item2 * (this.corpus.Similarity(p.Item1, bug.SummaryTerms) + this.corpus.Similarity(p.Item1, bug.DescriptionTerms)));
        }
    }
}
