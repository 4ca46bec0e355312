/*
 * Splits one source file's terms into twelve documents: names for each kind of declaration, plus
 * comments and string literals. TermCount adds all of them.
 */
using System.Xml.Serialization;

namespace Amalgam.Xml
{
    public class SourceFile
    {
        [XmlAttribute]
        public string Name { get; set; }
        /// <summary>
        /// This sum throws if any of the twelve documents is null, so every section, even an empty
        /// one, must exist before serializing. A new section is counted only if it is added here.
        /// </summary>
        [XmlAttribute]
        public int TermCount { get { return ClassNames.TermCount + Comments.TermCount + EnumNames.TermCount + FieldNames.TermCount + InterfaceNames.TermCount + MethodNames.TermCount + NamespaceNames.TermCount + ParameterNames.TermCount + PropertyNames.TermCount + StringLiterals.TermCount + StructNames.TermCount + VariableNames.TermCount; } set { } }
        public Document ClassNames { get; set; }
        public Document Comments { get; set; }
        public Document EnumNames { get; set; }
        public Document FieldNames { get; set; }
        public Document InterfaceNames { get; set; }
        public Document MethodNames { get; set; }
        public Document NamespaceNames { get; set; }
        public Document ParameterNames { get; set; }
        public Document PropertyNames { get; set; }
        public Document StringLiterals { get; set; }
        public Document StructNames { get; set; }
        public Document VariableNames { get; set; }
    }
}
