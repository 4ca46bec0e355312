/*
 * Models commits, bug reports and source files for bug localization, and wraps each bag of terms
 * as a named IDocument built from a term-count dictionary. DocumentSplitter turns a SourceFile
 * into the list of documents to compare. It either picks single parts by a ConstructType flag set
 * or, in mixed mode, builds four merged groups through termCountFromDocument and merge.
 * SimilarReport scores a file against a bug from earlier reports whose fixes touched a file of the
 * same name. Each earlier report adds its similarity to the bug within a corpus of all earlier
 * reports, divided by the size of its fix. The Functions namespace holds the per-element function
 * objects these steps pass to sequence helpers: filling and merging term counts, appending parts,
 * and small sequence and string functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using Opus.Text;
using Opus.Text.TfIdf;
using Opus.BugLocalization.Amalgam;
using Opus.BugLocalization.Functions;

namespace Opus.BugLocalization.Amalgam
{
    [Serializable, global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class Commit
    {
        /// <summary>
        /// A commit's identifier, time, message and touched paths, stored exactly as given with no
        /// checks; the string and list references may be null.
        /// </summary>
        internal string ShaValue;

        internal System.DateTime TimeValue;

        internal string MessageText;

        /// <summary>
        /// May be null or empty; HasFileInfo and ModifiesCSharpFile treat both as "no file
        /// information", while Files hands back whatever was stored.
        /// </summary>
        internal IEnumerable<string> FileList;

        /// <summary>
        /// The files sequence is kept by reference, not copied, so a lazy sequence is enumerated
        /// again by every HasFileInfo and ModifiesCSharpFile call.
        /// </summary>
        public Commit(string sha, System.DateTime time, string message, IEnumerable<string> files)
        {
            this.ShaValue = sha;
            this.TimeValue = time;
            this.MessageText = message;
            this.FileList = files;
        }

        public bool HasFileInfo
        {
            get
            {
                // The null test runs first so Any is never called on a null list, which would
                // throw.
                return this.FileList != null && Enumerable.Any<string>(this.FileList);
            }
        }

        /// <summary>
        /// The first seven characters of the SHA; a shorter SHA throws.
        /// </summary>
        public string ShortId
        {
            get
            {
                return this.ShaValue.Substring(0, 7);
            }
        }

        public string Sha
        {
            get
            {
                return this.ShaValue;
            }
        }

        public System.DateTime Time
        {
            get
            {
                return this.TimeValue;
            }
        }

        public string Message
        {
            get
            {
                return this.MessageText;
            }
        }

        public IEnumerable<string> Files
        {
            get
            {
                return this.FileList;
            }
        }

        public bool ModifiesCSharpFile
        {
            get
            {
                if (this.HasFileInfo)
                {
                    // Count walks the whole list rather than stopping at the first match; the
                    // result is true when at least one path passes the filter from
                    // SourceFileSelection.
                    return Enumerable.Count<string>(this.FileList, new Func<string, bool>(new SourceFileSelection.CSharpFileFilter().Invoke)) > 0;
                }
                else
                {
                    // A null or empty file list answers false without ever invoking the filter.
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// A bug report with its id, open and fix times, raw summary and description text, a term
    /// document for each text and one for both combined, and the paths its fix changed.
    /// </summary>
    [Serializable, global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class BugReport
    {
        /// <summary>
        /// SimilarReport reads this field directly, both as the query for the bug being scored and
        /// as the corpus entry for older reports, so what it holds drives all scoring.
        /// </summary>
        internal IDocument allTerms;

        internal int ReportId;

        internal System.DateTime FixedAt;

        internal System.DateTime OpenedAt;

        internal string SummaryText;

        internal IDocument SummaryDocument;

        internal string DescriptionText;

        internal IDocument DescriptionDocument;

        /// <summary>
        /// scoreRForBugs divides by the number of entries here and modifies matches file names
        /// against them; it is the only field with a public setter, so it can change after
        /// construction.
        /// </summary>
        internal IEnumerable<string> FixedFileList;

        /// <summary>
        /// allTerms holds the summary's and the description's counts added together.
        /// </summary>
        public BugReport(int id, System.DateTime fixedAt, System.DateTime openedAt, string summary, IDictionary<string, int> summaryTerms, string description, IDictionary<string, int> descriptionTerms, IEnumerable<string> fixedFiles)
        {
            this.ReportId = id;
            this.FixedAt = fixedAt;
            this.OpenedAt = openedAt;
            this.SummaryText = summary;
            // The report id is put into each document name, so id 42 gives "#42#Summary",
            // "#42#Description" and "#42#AllTerms", and documents from different reports keep
            // distinct names.
            this.SummaryDocument = new Document("#" + id + "#Summary", summaryTerms);
            this.DescriptionText = description;
            this.DescriptionDocument = new Document("#" + id + "#Description", descriptionTerms);
            this.FixedFileList = fixedFiles;
            // The combined counts go into a new dictionary that both accumulator passes write
            // into, the summary pairs first and then the description pairs.
            Dictionary<string, int> allTermCounts = new Dictionary<string, int>();
            SeqModule.Iterate<KeyValuePair<string, int>>(new TermAggregation.TermCountAccumulator(allTermCounts), summaryTerms);
            SeqModule.Iterate<KeyValuePair<string, int>>(new TermAggregation.TermCountAccumulator(allTermCounts), descriptionTerms);
            // The combined document is only created after both passes, so it sees the final
            // totals.
            this.allTerms = new Document("#" + id + "#AllTerms", allTermCounts);
        }

        public int Id
        {
            get
            {
                return this.ReportId;
            }
        }

        public System.DateTime FixDate
        {
            get
            {
                return this.FixedAt;
            }
        }

        public System.DateTime OpenDate
        {
            get
            {
                return this.OpenedAt;
            }
        }

        public string Summary
        {
            get
            {
                return this.SummaryText;
            }
        }

        public IDocument SummaryTerms
        {
            get
            {
                return this.SummaryDocument;
            }
        }

        public string Description
        {
            get
            {
                return this.DescriptionText;
            }
        }

        public IDocument DescriptionTerms
        {
            get
            {
                return this.DescriptionDocument;
            }
        }

        public IEnumerable<string> FixedFiles
        {
            get
            {
                return this.FixedFileList;
            }
            set
            {
                this.FixedFileList = value;
            }
        }

        public IDocument AllTerms
        {
            get
            {
                return this.allTerms;
            }
        }
    }

    /// <summary>
    /// A source file path plus one term document for each of twelve kinds of code construct, each
    /// named path + "#" + kind, for example "src/A.cs#MethodNames".
    /// </summary>
    [Serializable, global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class SourceFile
    {
        internal string FilePath;

        internal IDocument ClassNameDocument;

        internal IDocument EnumNameDocument;

        internal IDocument FieldNameDocument;

        internal IDocument InterfaceNameDocument;

        internal IDocument MethodNameDocument;

        internal IDocument NamespaceNameDocument;

        internal IDocument ParameterNameDocument;

        internal IDocument PropertyNameDocument;

        internal IDocument StructNameDocument;

        internal IDocument VariableNameDocument;

        internal IDocument CommentDocument;

        internal IDocument StringLiteralDocument;

        public SourceFile(string path, IDictionary<string, int> classNames, IDictionary<string, int> enumNames, IDictionary<string, int> fieldNames, IDictionary<string, int> interfaceNames, IDictionary<string, int> methodNames, IDictionary<string, int> namespaceNames, IDictionary<string, int> parameterNames, IDictionary<string, int> propertyNames, IDictionary<string, int> structNames, IDictionary<string, int> variableNames, IDictionary<string, int> comments, IDictionary<string, int> stringLiterals)
        {
            this.FilePath = path;
            // DocumentSplitter and SimilarReport read these internal fields directly rather than
            // through the public properties.
            this.ClassNameDocument = new Document(path + "#ClassNames", classNames);
            this.EnumNameDocument = new Document(path + "#EnumNames", enumNames);
            this.FieldNameDocument = new Document(path + "#FieldNames", fieldNames);
            this.InterfaceNameDocument = new Document(path + "#InterfaceNames", interfaceNames);
            this.MethodNameDocument = new Document(path + "#MethodNames", methodNames);
            this.NamespaceNameDocument = new Document(path + "#NamespaceNames", namespaceNames);
            this.ParameterNameDocument = new Document(path + "#ParameterNames", parameterNames);
            this.PropertyNameDocument = new Document(path + "#PropertyNames", propertyNames);
            this.StructNameDocument = new Document(path + "#StructNames", structNames);
            this.VariableNameDocument = new Document(path + "#VariableNames", variableNames);
            this.CommentDocument = new Document(path + "#Comments", comments);
            this.StringLiteralDocument = new Document(path + "#StringLiterals", stringLiterals);
        }

        public string Path
        {
            get
            {
                return this.FilePath;
            }
        }

        public IDocument ClassNames
        {
            get
            {
                return this.ClassNameDocument;
            }
        }

        public IDocument EnumNames
        {
            get
            {
                return this.EnumNameDocument;
            }
        }

        public IDocument FieldNames
        {
            get
            {
                return this.FieldNameDocument;
            }
        }

        public IDocument InterfaceNames
        {
            get
            {
                return this.InterfaceNameDocument;
            }
        }

        public IDocument MethodNames
        {
            get
            {
                return this.MethodNameDocument;
            }
        }

        public IDocument NamespaceNames
        {
            get
            {
                return this.NamespaceNameDocument;
            }
        }

        public IDocument ParameterNames
        {
            get
            {
                return this.ParameterNameDocument;
            }
        }

        public IDocument PropertyNames
        {
            get
            {
                return this.PropertyNameDocument;
            }
        }

        public IDocument StructNames
        {
            get
            {
                return this.StructNameDocument;
            }
        }

        public IDocument VariableNames
        {
            get
            {
                return this.VariableNameDocument;
            }
        }

        public IDocument Comments
        {
            get
            {
                return this.CommentDocument;
            }
        }

        public IDocument StringLiterals
        {
            get
            {
                return this.StringLiteralDocument;
            }
        }

        public string UnixPath
        {
            get
            {
                // Only backslashes are replaced, so "C:\src\A.cs" becomes "C:/src/A.cs"; nothing
                // else about the path changes.
                return this.FilePath.Replace('\\', '/');
            }
        }

        /// <summary>
        /// Splits on both kinds of separator and drops empty pieces, so "src\Foo\Bar.cs" and
        /// "src/Foo/Bar.cs/" both give the last piece; an empty or separator-only path leaves no
        /// pieces and parts[-1] throws IndexOutOfRangeException.
        /// </summary>
        internal static string FileNameFromPath(string pathName)
        {
            char[] separators = new char[] { '\\', '/' };
            string[] parts = pathName.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            return parts[parts.Length - 1];
        }

        public string FileName
        {
            get
            {
                // Computed again on every read; nothing is cached.
                return SourceFile.FileNameFromPath(this.FilePath);
            }
        }
    }

    /// <summary>
    /// Picks which term documents of a SourceFile take part in comparison; partsFromFile is the
    /// entry point and the two fields decide its behavior.
    /// </summary>
    [Serializable, global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class DocumentSplitter {
        /// <summary>
        /// A flag set of constructs; it is read only when isMixedMode is false.
        /// </summary>
        internal ConstructType selectedConstructs;

        /// <summary>
        /// When true, partsFromFile ignores selectedConstructs and always returns the four merged
        /// groups.
        /// </summary>
        internal bool isMixedMode;

        /// <summary>
        /// Each single-construct mode maps to the matching flag, All and Mixed both map to All, and
        /// any other value maps to None; whether grouping is mixed is therefore held in
        /// isMixedMode, not in the flags.
        /// </summary>
        public static ConstructType constructTypesForMode(StructuralSimilarityCalculationMode sscm)
        {
            switch (sscm)
            {
                case StructuralSimilarityCalculationMode.Default:
                    {
                        return ConstructType.Default;
                    }
                case StructuralSimilarityCalculationMode.ClassNames:
                    {
                        return ConstructType.ClassNames;
                    }
                case StructuralSimilarityCalculationMode.Comments:
                    {
                        return ConstructType.Comments;
                    }
                case StructuralSimilarityCalculationMode.EnumNames:
                    {
                        return ConstructType.EnumNames;
                    }
                case StructuralSimilarityCalculationMode.FieldNames:
                    {
                        return ConstructType.FieldNames;
                    }
                case StructuralSimilarityCalculationMode.InterfaceNames:
                    {
                        return ConstructType.InterfaceNames;
                    }
                case StructuralSimilarityCalculationMode.MethodNames:
                    {
                        return ConstructType.MethodNames;
                    }
                case StructuralSimilarityCalculationMode.NamespaceNames:
                    {
                        return ConstructType.NamespaceNames;
                    }
                case StructuralSimilarityCalculationMode.ParameterNames:
                    {
                        return ConstructType.ParameterNames;
                    }
                case StructuralSimilarityCalculationMode.PropertyNames:
                    {
                        return ConstructType.PropertyNames;
                    }
                case StructuralSimilarityCalculationMode.StringLiterals:
                    {
                        return ConstructType.StringLiterals;
                    }
                case StructuralSimilarityCalculationMode.StructNames:
                    {
                        return ConstructType.StructNames;
                    }
                case StructuralSimilarityCalculationMode.VariableNames:
                    {
                        return ConstructType.VariableNames;
                    }
                case StructuralSimilarityCalculationMode.All:
                    {
                        return ConstructType.All;
                    }
                case StructuralSimilarityCalculationMode.Mixed:
                    {
                        // Mixed gives the same flags as All; the two modes differ only through
                        // isMixedMode.
                        return ConstructType.All;
                    }
                default:
                    {
                        return ConstructType.None;
                    }
            }
        }

        /// <summary>
        /// Tests the flags in a fixed order and prepends each hit, so the returned list runs in
        /// reverse of the test order: with ClassNames and Comments set the result is [ClassNames
        /// document; Comments document].
        /// </summary>
        public FSharpList<IDocument> partsFromFile(SourceFile f)
        {
            if (this.isMixedMode)
            {
                return this.mixedPartsFromFile(f);
            }
            else
            {
                // Starts empty, so a flag set that matches none of the tested flags yields an
                // empty list.
                FSharpList<IDocument> parts = FSharpList<IDocument>.Empty;
                if (this.selectedConstructs.HasFlag(ConstructType.VariableNames))
                {
                    parts = FSharpList<IDocument>.Cons(f.VariableNameDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.StructNames))
                {
                    parts = FSharpList<IDocument>.Cons(f.StructNameDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.StringLiterals))
                {
                    parts = FSharpList<IDocument>.Cons(f.StringLiteralDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.PropertyNames))
                {
                    parts = FSharpList<IDocument>.Cons(f.PropertyNameDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.ParameterNames))
                {
                    parts = FSharpList<IDocument>.Cons(f.ParameterNameDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.NamespaceNames))
                {
                    parts = FSharpList<IDocument>.Cons(f.NamespaceNameDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.MethodNames))
                {
                    parts = FSharpList<IDocument>.Cons(f.MethodNameDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.InterfaceNames))
                {
                    parts = FSharpList<IDocument>.Cons(f.InterfaceNameDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.FieldNames))
                {
                    parts = FSharpList<IDocument>.Cons(f.FieldNameDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.EnumNames))
                {
                    parts = FSharpList<IDocument>.Cons(f.EnumNameDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.Comments))
                {
                    parts = FSharpList<IDocument>.Cons(f.CommentDocument, parts);
                }
                if (this.selectedConstructs.HasFlag(ConstructType.ClassNames))
                {
                    // ClassNames is tested last, so when selected it always heads the list.
                    parts = FSharpList<IDocument>.Cons(f.ClassNameDocument, parts);
                }
                return parts;
            }
        }

        /// <summary>
        /// Rebuilds a plain term-count dictionary from a document by asking it the occurrence count
        /// of each distinct term.
        /// </summary>
        internal IDictionary<string, int> termCountFromDocument(IDocument doc)
        {
            // The capacity is set to the distinct-term count, which is exactly how many entries
            // will be written.
            IDictionary<string, int> termCounts = new Dictionary<string, int>(doc.DistinctTermCount);
            FSharpSet<string> distinctTerms = doc.DistinctTerms;
            SeqModule.Iterate<string>(new TermFunctions.TermCountFiller(doc, termCounts), distinctTerms);
            return termCounts;
        }

        /// <summary>
        /// Returns a new dictionary holding the sum of both inputs per term; neither input is
        /// changed.
        /// </summary>
        internal IDictionary<string, int> merge(IDictionary<string, int> terms1, IDictionary<string, int> terms2)
        {
            // The copy of terms2 is the base and each pair of terms1 is then added into it, so a
            // term present in only one input keeps its count.
            IDictionary<string, int> mergedTerms = new Dictionary<string, int>(terms2);
            SeqModule.Iterate<KeyValuePair<string, int>>(new TermFunctions.TermCountMerger(mergedTerms), terms1);
            return mergedTerms;
        }

        /// <summary>
        /// Builds exactly four documents regardless of which are empty: all type names, method
        /// names, all variable-like names, and comments together with string literals.
        /// </summary>
        internal FSharpList<IDocument> mixedPartsFromFile(SourceFile f)
        {
            IDictionary<string, int> classNameCount = this.termCountFromDocument(f.ClassNameDocument);
            IDictionary<string, int> enumNameCount = this.termCountFromDocument(f.EnumNameDocument);
            IDictionary<string, int> interfaceNameCount = this.termCountFromDocument(f.InterfaceNameDocument);
            IDictionary<string, int> namespaceNameCount = this.termCountFromDocument(f.NamespaceNameDocument);
            IDictionary<string, int> structNameCount = this.termCountFromDocument(f.StructNameDocument);
            // Counts are added pairwise, so the merge order does not change the totals; a term
            // seen once among class names and twice among namespace names ends up with 3.
            IDictionary<string, int> namespaceAndStructNames = this.merge(namespaceNameCount, structNameCount);
            IDictionary<string, int> withInterfaceNames = this.merge(interfaceNameCount, namespaceAndStructNames);
            IDictionary<string, int> withEnumNames = this.merge(enumNameCount, withInterfaceNames);
            IDictionary<string, int> typeNames = this.merge(classNameCount, withEnumNames);
            // The new document takes the "#ClassNames" suffix even though it also holds enum,
            // interface, namespace and struct names, so its name matches that of the file's
            // class-name document.
            IDocument typeNamesDoc = new Document(f.FilePath + "#ClassNames", typeNames);

            // Method names need no merging, so the file's own document is reused, not copied.
            IDocument methodNamesDoc = f.MethodNameDocument;

            IDictionary<string, int> fieldNameCount = this.termCountFromDocument(f.FieldNameDocument);
            IDictionary<string, int> paramNameCount = this.termCountFromDocument(f.ParameterNameDocument);
            IDictionary<string, int> propNameCount = this.termCountFromDocument(f.PropertyNameDocument);
            IDictionary<string, int> varNameCount = this.termCountFromDocument(f.VariableNameDocument);
            IDictionary<string, int> propAndVarNames = this.merge(propNameCount, varNameCount);
            IDictionary<string, int> withParamNames = this.merge(paramNameCount, propAndVarNames);
            IDictionary<string, int> variableNames = this.merge(fieldNameCount, withParamNames);
            // Field, parameter, property and variable names combined, named with the
            // "#VariableNames" suffix.
            IDocument variableNamesDoc = new Document(f.FilePath + "#VariableNames", variableNames);

            IDictionary<string, int> commentsCount = this.termCountFromDocument(f.CommentDocument);
            IDictionary<string, int> literalsCount = this.termCountFromDocument(f.StringLiteralDocument);
            IDictionary<string, int> commentsAndLiteralsCount = this.merge(commentsCount, literalsCount);
            // Comments and string literals combined, named with the "#Comments" suffix.
            IDocument commentsAndLiterals = new Document(f.FilePath + "#Comments", commentsAndLiteralsCount);

            // Fixed order: type names, method names, variable-like names, then comments and
            // literals.
            return FSharpList<IDocument>.Cons(typeNamesDoc, FSharpList<IDocument>.Cons(methodNamesDoc, FSharpList<IDocument>.Cons(variableNamesDoc, FSharpList<IDocument>.Cons(commentsAndLiterals, FSharpList<IDocument>.Empty))));
        }
    }
}

namespace Opus.BugLocalization.Functions
{
    internal static class SequenceClosures
    {
        /// <summary>
        /// Folder step that adds the parts of one source file to the documents gathered so far.
        /// </summary>
        [Serializable]
        internal class AppendPartsFunction : OptimizedClosures.FSharpFunc<IEnumerable<IDocument>, SourceFile, IEnumerable<IDocument>> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public StructureComponent structureComponent;

            public override IEnumerable<IDocument> Invoke(IEnumerable<IDocument> acc, SourceFile elem)
            {
                // partsFromFile runs right away for elem, and its list is appended after acc,
                // which itself is left unchanged.
                return SeqModule.Append<IDocument>(acc, this.structureComponent.documentSplitter.partsFromFile(elem));
            }
        }

        /// <summary>
        /// Yields the value 1.0 twelve times, once for each integer from 1 to 12, which is stored
        /// in Index while the value is current.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class RangeWeightSequence : GeneratedSequenceBase<double>
        {
            public int Index;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<int> @enum;

            /// <summary>
            /// 0 before the first step, 1 once the range enumerator exists, 2 after a value has
            /// been produced, 3 once finished.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public double current;

            public RangeWeightSequence(int index, IEnumerator<int> @enum, int state, double current)
            {
                this.Index = index;
                this.@enum = @enum;
                this.State = state;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 when a new value sits in current and 0 when the sequence is done; next is
            /// never assigned.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<double> next)
            {
                bool advance = true;
                switch (this.State)
                {
                    case 1:
                        advance = false;
                        break;
                    case 2:
                        // Index is cleared before moving to the next integer.
                        this.Index = 0;
                        break;
                    case 3:
                        // A finished sequence stays finished and keeps yielding no values.
                        this.current = 0.0;
                        return 0;
                    default:
                        // A range starting at 1 with step 1 and ending at 12, so there are twelve
                        // steps.
                        this.@enum = Operators.OperatorIntrinsics.RangeInt32(1, 1, 12).GetEnumerator();
                        this.State = 1;
                        break;
                }

                // Entering in state 1 clears advance and goes straight to finishing.
                if (advance && this.@enum.MoveNext())
                {
                    this.Index = this.@enum.Current;
                    this.State = 2;
                    this.current = 1.0;
                    return 1;
                }

                // Finishing disposes and drops the enumerator and sets state 3, so a later Close
                // has nothing left to release.
                this.State = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
                this.@enum = null;
                this.current = 0.0;
                return 0;
            }

            /// <summary>
            /// Loops until state 3; the state is set to 3 before Dispose runs so a throwing Dispose
            /// ends the loop, and the exception is kept and thrown after the loop.
            /// </summary>
            public override void Close()
            {
                Exception error = null;
                while (this.State != 3)
                {
                    try
                    {
                        if (this.State != 0)
                        {
                            this.State = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
                        }
                        this.State = 3;
                        this.current = 0.0;
                    }
                    catch (Exception ex)
                    {
                        // A thrown value wrapped in RuntimeWrappedException is unwrapped before
                        // being kept.
                        error = ex is RuntimeWrappedException ? (Exception)((RuntimeWrappedException)ex).WrappedException : ex;
                    }
                }

                if (error != null)
                {
                    throw error;
                }
            }

            public override bool CheckClose
            {
                get
                {
                    // Closing matters only in states 1 and 2, while an enumerator may still be
                    // held.
                    switch (this.State)
                    {
                        case 0:
                        case 3:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            [DebuggerNonUserCode]
            public override double LastGenerated
            {
                get
                {
                    return this.current;
                }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<double> GetFreshEnumerator()
            {
                return new SequenceClosures.RangeWeightSequence(0, null, 0, 0.0);
            }
        }

        /// <summary>
        /// Behaves exactly like RangeWeightSequence: twelve 1.0 values over the range 1 to 12, with
        /// the same states and the same closing steps.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class RangeWeightSequenceAlt : GeneratedSequenceBase<double>
        {
            public int Index;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<int> @enum;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public double current;

            public RangeWeightSequenceAlt(int index, IEnumerator<int> @enum, int state, double current)
            {
                this.Index = index;
                this.@enum = @enum;
                this.State = state;
                this.current = current;
            }

            public override int GenerateNext(ref IEnumerable<double> next)
            {
                bool advance = true;
                switch (this.State)
                {
                    case 1:
                        advance = false;
                        break;
                    case 2:
                        this.Index = 0;
                        break;
                    case 3:
                        this.current = 0.0;
                        return 0;
                    default:
                        // The same 1-to-12 range as the other sequence.
                        this.@enum = Operators.OperatorIntrinsics.RangeInt32(1, 1, 12).GetEnumerator();
                        this.State = 1;
                        break;
                }

                if (advance && this.@enum.MoveNext())
                {
                    this.Index = this.@enum.Current;
                    this.State = 2;
                    this.current = 1.0;
                    return 1;
                }

                this.State = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
                this.@enum = null;
                this.current = 0.0;
                return 0;
            }

            public override void Close()
            {
                Exception error = null;
                // Same closing loop: the state is set before Dispose and any error is thrown after
                // the loop.
                while (this.State != 3)
                {
                    try
                    {
                        if (this.State != 0)
                        {
                            this.State = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
                        }
                        this.State = 3;
                        this.current = 0.0;
                    }
                    catch (Exception ex)
                    {
                        error = ex is RuntimeWrappedException ? (Exception)((RuntimeWrappedException)ex).WrappedException : ex;
                    }
                }

                if (error != null)
                {
                    throw error;
                }
            }

            public override bool CheckClose
            {
                get
                {
                    switch (this.State)
                    {
                        case 0:
                        case 3:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            [DebuggerNonUserCode]
            public override double LastGenerated
            {
                get
                {
                    return this.current;
                }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<double> GetFreshEnumerator()
            {
                // Starts a new, independent enumeration at state 0.
                return new SequenceClosures.RangeWeightSequenceAlt(0, null, 0, 0.0);
            }
        }

        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        [Serializable]
        internal class IdentityStringFunction : FSharpFunc<string, string> {
            internal IdentityStringFunction()
            {
            }

            public override string Invoke(string x)
            {
                return x;
            }
        }

        /// <summary>
        /// Forwards each call to the held function, returning its string.
        /// </summary>
        [Serializable]
        internal class BoundIntToStringFunction : FSharpFunc<int, string> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, string> Inner;

            internal BoundIntToStringFunction(FSharpFunc<int, string> inner)
            {
                this.Inner = inner;
            }

            public override string Invoke(int arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        /// <summary>
        /// Applies the held curried function to the first int and wraps the function it returns, so
        /// Invoke(a).Invoke(b) equals Inner.Invoke(a).Invoke(b).
        /// </summary>
        [Serializable]
        internal class CurriedIntToStringFactory : FSharpFunc<int, FSharpFunc<int, string>> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, string>> Inner;

            internal CurriedIntToStringFactory(FSharpFunc<int, FSharpFunc<int, string>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<int, string> Invoke(int arg10)
            {
                var bound = this.Inner.Invoke(arg10);
                return new SequenceClosures.BoundIntToStringFunction(bound);
            }
        }
    }

    internal static class TermFunctions
    {
        /// <summary>
        /// For each term it is given, writes that term's occurrence count in doc into terms.
        /// </summary>
        [Serializable]
        internal class TermCountFiller
            : FSharpFunc<string, Unit> {
            public IDocument doc;

            public IDictionary<string, int> terms;

            internal TermCountFiller(IDocument doc, IDictionary<string, int> terms)
            {
                this.doc = doc;
                this.terms = terms;
            }

            public override Unit Invoke(string t)
            {
                // The indexer overwrites any count already stored for the term; null is returned
                // as the unit result.
                terms[t] = doc.TermOccurrenceCount(t); return null;
            }
        }

        /// <summary>
        /// Adds each incoming term count into mergedTerms, which it changes in place.
        /// </summary>
        [Serializable]
        internal class TermCountMerger
            : FSharpFunc<KeyValuePair<string, int>, Unit> {
            public IDictionary<string, int> mergedTerms;

            internal TermCountMerger(IDictionary<string, int> mergedTerms)
            {
                this.mergedTerms = mergedTerms;
            }

            public override Unit Invoke(KeyValuePair<string, int> t)
            {
                var key = t.Key;
                var value = t.Value;

                // An existing key gets the sum, so a stored "parse" of 2 and an incoming 3 become
                // 5; a new key is inserted with the incoming value.
                if (this.mergedTerms.ContainsKey(key))
                {
                    this.mergedTerms[key] = this.mergedTerms[key] + value; return null;
                }
                else
                {
                    this.mergedTerms[key] = value; return null;
                }
            }
        }
    }
}

namespace Opus.BugLocalization.Amalgam
{
    /// <summary>
    /// Scores a source file for a bug by the similarity of earlier reports whose fixes touched a
    /// file of the same name.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class SimilarReport
    {
        /// <summary>
        /// True when some fixed-file entry of the bug contains the file's name; a null fixed-file
        /// list makes Count throw.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static bool modifies(SourceFile file, BugReport bug)
        {
            // Both sides are lowercased, so the test ignores case, and a substring test is used:
            // "foo.cs" also matches "src/barfoo.cs".
            string fileName = SourceFile.FileNameFromPath(file.FilePath).ToLower();
            return Enumerable.Count<string>(bug.FixedFileList, new Func<string, bool>(new SimilarReport.FileNameMatcher(fileName).Invoke)) > 0;
        }

        /// <summary>
        /// In scoreR the query is the scored bug's combined terms and the corpus holds the combined
        /// terms of every older report.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static double scoreRForBugs(IDocument query, BugReport otherBug, ICorpus corpus)
        {
            // The older report's full term document is compared to the query, not just its summary
            // or description.
            // The similarity is divided by the number of files the fix touched, so a report whose
            // fix spans many files counts for less. For example, a similarity of 0.6 with three
            // fixed files scores 0.2. The count is an int, so this is double divided by int. With
            // zero fixed files the result is positive infinity, or NaN when the similarity is also
            // 0.
            return corpus.Similarity(otherBug.allTerms, query) / Enumerable.Count<string>(otherBug.FixedFileList);
        }

        /// <summary>
        /// Sums scoreRForBugs over the reports opened before the bug whose fix modified the file;
        /// the corpus holds the terms of every report opened before the bug.
        /// </summary>
        public static double scoreR(SourceFile file, BugReport bug, IEnumerable<BugReport> reports)
        {
            // The comparison is strict, so a report opened at the same instant as the bug,
            // including the bug itself, is left out.
            IEnumerable<BugReport> olderReports = Enumerable.Where<BugReport>(reports, new Func<BugReport, bool>(new SimilarReport.OlderThanPredicate(bug).Invoke));
            // Only older reports are tested, so a fixing report always also belongs to the corpus
            // built below.
            IEnumerable<BugReport> fixingReports = Enumerable.Where<BugReport>(olderReports, new Func<BugReport, bool>(new SimilarReport.ModifiesFilePredicate(file).Invoke));
            // With no matching earlier fix the score is 0 and no corpus is built.
            if (!Enumerable.Any<BugReport>(fixingReports))
            {
                return 0.0;
            }
            // The corpus is made from all older reports, including those that never touched the
            // file, not only the fixing ones.
            ICorpus corpus = new Corpus(SeqModule.Map<BugReport, IDocument>(new SimilarReport.AllTermsSelector(), olderReports));
            // Per-report scores are added: two fixing reports scoring 0.2 and 0.15 give 0.35.
            return Enumerable.Sum<BugReport>(fixingReports, other => SimilarReport.scoreRForBugs(bug.allTerms, other, corpus));
        }

        /// <summary>
        /// Case-insensitive substring test of one fixed-file entry against a lowercased file name.
        /// </summary>
        [Serializable]
        internal class FileNameMatcher
        {
            public string fileName;

            public FileNameMatcher(string fileName)
            {
                this.fileName = fileName;
            }

            internal bool Invoke(string arg)
            {
                // Each entry is lowercased on every call; the stored name is expected to be
                // lowercased already, as modifies does.
                return arg.ToLower().Contains(this.fileName);
            }
        }

        /// <summary>
        /// Keeps reports opened strictly before the given bug report.
        /// </summary>
        [Serializable]
        internal class OlderThanPredicate
        {
            public BugReport bugReport;

            public OlderThanPredicate(BugReport bugReport)
            {
                this.bugReport = bugReport;
            }

            internal bool Invoke(BugReport arg)
            {
                return arg.OpenedAt < this.bugReport.OpenedAt;
            }
        }

        /// <summary>
        /// Keeps reports whose fix modified a file with the held file's name, through modifies.
        /// </summary>
        [Serializable]
        internal class ModifiesFilePredicate
        {
            public SourceFile file;

            public ModifiesFilePredicate(SourceFile file)
            {
                this.file = file;
            }

            internal bool Invoke(BugReport arg)
              => modifies(this.file, arg);
        }

        /// <summary>
        /// Maps a report to its combined term document for building the corpus.
        /// </summary>
        [Serializable]
        internal class AllTermsSelector : FSharpFunc<BugReport, IDocument> {
            internal AllTermsSelector()
            {
            }

            public override IDocument Invoke(BugReport olderBugReport)
            {
                return olderBugReport.allTerms;
            }
        }
    }
}
