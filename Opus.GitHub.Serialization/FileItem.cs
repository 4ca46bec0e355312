/*
 * Data-contract model of one file entry in a commit record, mapping the required "sha" and
 * "filename" keys.
 */
using System.Runtime.Serialization;

namespace Opus.GitHub.Serialization
{
    [DataContractAttribute]
    public class FileItem
    {
        [DataMemberAttribute(Name = "sha", IsRequired = true)]
        public string SHA { get; set; }
        [DataMemberAttribute(Name = "filename", IsRequired = true)]
        public string FileName { get; set; }
    }
}
