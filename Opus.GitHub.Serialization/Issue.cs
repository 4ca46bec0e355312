/*
 * Holds one issue record: its number, title, body, linked commit ids, labels and two timestamps.
 * The timestamps stay as raw JSON strings in private fields and are parsed on every read of
 * CreatedAt or ClosedAt, so a malformed value fails on access rather than at load. HasBugLabel
 * flags the issue when any label name contains one of the BugLabels words. HasCommitInfo tells the
 * commit lookups whether there are ids to resolve. Equals, GetHashCode and == compare the issue
 * number only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Opus.GitHub.Serialization
{
    [DataContractAttribute]
    [KnownType(typeof(Label))]
    public class Issue
    {
        #region Fields
        /// <summary>
        /// Matched as lower-case substrings of label names, so "Bugfix" matches through "bug", and
        /// so does "Debugging".
        /// </summary>
        public static readonly string[] BugLabels = {
            "bug",
            "error",
            "defect",
            "fault",
            "failure",
            "crash",
            "fix",
            "hotfix"
        };

        /// <summary>
        /// DataMember applies to private fields as well, so these strings are filled straight from
        /// the JSON.
        /// </summary>
        [DataMemberAttribute(Name = "created_at", IsRequired = true)]
        private string created_at;
        [DataMemberAttribute(Name = "closed_at", IsRequired = true)]
        private string closed_at;
        #endregion

        #region Properties
        [DataMemberAttribute(Name = "number", IsRequired = true)]
        public int Number { get; set; }
        [DataMemberAttribute(Name = "title", IsRequired = true)]
        public string Title { get; set; }
        [DataMemberAttribute(Name = "body", IsRequired = true)]
        public string Body { get; set; }
        /// <summary>
        /// Data-contract deserialization skips initializers, so a record without "commit_ids"
        /// leaves this null, which HasCommitInfo checks.
        /// </summary>
        [DataMemberAttribute(Name = "commit_ids", IsRequired = false)]
        public IEnumerable<string> CommitIds { get; set; } = new List<string>();
        [DataMemberAttribute(Name = "labels", IsRequired = false)]
        public IEnumerable<Label> Labels { get; set; } = new List<Label>();
        #endregion

        #region Inferred Properties
        public DateTime CreatedAt
        {
            get
            {
                // Parses on every read and throws on null or malformed text. RoundtripKind keeps
                // the Kind the string implies.
                return DateTime.Parse(created_at, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }

            set
            {
                // Writes in "o" form so that the getter parses it back to the same instant and
                // Kind.
                created_at = $"{value:o}";
            }
        }
        public DateTime ClosedAt
        {
            get
            {
                // Parsed the same way as CreatedAt, with no cached value.
                return DateTime.Parse(closed_at, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }

            set
            {
                closed_at = $"{value:o}";
            }
        }
        public bool HasBugLabel
        {
            get
            {
                if (Labels == null)
                {
                    return false;
                }

                foreach (Label l in Labels)
                {
                    // Blank names are skipped, and lowering the name makes the match
                    // case-insensitive.
                    if (!string.IsNullOrWhiteSpace(l.Name))
                    {
                        var name = l.Name.ToLower();
                        foreach (string s in BugLabels)
                        {
                            if (name.Contains(s))
                            {
                                // Stops at the first label that contains any bug word.
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Not a data member, so it is never read from JSON and stays false after loading unless
        /// something sets it.
        /// </summary>
        public bool IsPullRequest { get; set; }
        public bool HasCommitInfo
        {
            get { return CommitIds != null && CommitIds.Count() > 0; }
        }
        #endregion

        #region Object overrides
        protected static bool AreEqual(Issue a, Issue b)
        {
            // Only Number counts, so two records with the same number are equal whatever their
            // titles.
            return (a.Number == b.Number);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return AreEqual(this, (Issue)obj);
        }
        public override int GetHashCode()
        {
            // The number itself serves as the hash, which stays consistent with AreEqual.
            return Number;
        }
        public static bool operator ==(Issue a, Issue b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            // The object casts keep these null tests from calling this operator recursively.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return AreEqual(a, b);
        }
        public static bool operator !=(Issue a, Issue b)
        {
            return !(a == b);
        }
        public override string ToString()
        {
            return $"#{Number}";
        }
        #endregion
    }
}
