/*
 * Data-contract model of an issue label, and only its required "name" key is read.
 */
using System.Runtime.Serialization;

namespace Opus.GitHub.Serialization
{
    [DataContractAttribute]
    public class Label
    {
        [DataMemberAttribute(Name = "name", IsRequired = true)]
        public string Name { get; set; }
    }
}
