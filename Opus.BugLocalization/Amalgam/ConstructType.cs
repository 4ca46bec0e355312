/*
 * Bit flags, one per kind of source construct, combined with bitwise OR to pick which constructs
 * are used; the larger named values are preset combinations.
 */
using System;
using Microsoft.FSharp.Core;

namespace Opus.BugLocalization.Amalgam
{
    [Serializable, Flags, CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum ConstructType
    {
        None = 0,
        ClassNames = 1,
        Comments = 2,
        EnumNames = 4,
        FieldNames = 8,
        InterfaceNames = 16,
        MethodNames = 32,
        NamespaceNames = 64,
        ParameterNames = 128,
        PropertyNames = 256,
        StringLiterals = 512,
        StructNames = 1024,
        VariableNames = 2048,
        /// <summary>
        /// 2083 = 2048 + 32 + 2 + 1, which is VariableNames, MethodNames, Comments and ClassNames.
        /// </summary>
        Default = 2083,
        All = 4095,
        /// <summary>
        /// 3581 sets every construct bit but Comments and StringLiterals.
        /// </summary>
        DeclarationOnly = 3581,
    }
}
