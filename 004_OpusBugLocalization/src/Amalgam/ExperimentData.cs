using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Opus.BugLocalization.Functions;
using Opus.Text.TfIdf;

namespace Opus.BugLocalization.Amalgam
{
    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum StructuralSimilarityCalculationMode
    {
        /// <summary>
        /// Values 1 to 12 name one construct each, in ConstructType's order but numbered
        /// sequentially rather than as bits. 100 and 200 sit outside that range.
        /// </summary>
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
    }

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public class StructureComponent
    {
        internal DocumentSplitter documentSplitter;
        internal Corpus corpus;
        /// <summary>
        /// Weights for the parts produced by documentSplitter.
        /// </summary>
        internal FSharpList<double> partWeights;
    }
}
