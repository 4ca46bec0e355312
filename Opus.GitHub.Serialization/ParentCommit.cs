/*
 * Data-contract model of a parent-commit reference inside a commit record. It maps the "sha",
 * "url" and "html_url" keys, and all three are required.
 */
using System.Runtime.Serialization;

namespace Opus.GitHub.Serialization
{
    [DataContractAttribute]
    public class ParentCommit
    {
        [DataMemberAttribute(Name = "sha", IsRequired = true)]
        public string Sha { get; set; }
        [DataMemberAttribute(Name = "url", IsRequired = true)]
        public string Url { get; set; }
        [DataMemberAttribute(Name = "html_url", IsRequired = true)]
        public string HtmlUrl { get; set; }
    }
}
