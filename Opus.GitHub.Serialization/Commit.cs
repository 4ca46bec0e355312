/*
 * Holds one commit record read from JSON: its SHA, the files it touched, its date, message, parent
 * records and URL. The date is stored as a DateTime in Date. CommitDate is the serialized view of
 * it: deserialization parses the text into Date, and serialization formats Date back with the
 * round-trip "o" specifier. The derived properties report whether file info is present and whether
 * any touched file name ends in ".cs" regardless of case. Equals, GetHashCode and == compare the
 * SHA only, and ToString returns the seven-character prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Opus.GitHub.Serialization
{
    [DataContractAttribute]
    [KnownType(typeof(FileItem))]
    public class Commit
    {
        #region Properties
        /// <summary>
        /// IsRequired makes deserialization fail when the "sha" key is absent.
        /// </summary>
        [DataMemberAttribute(Name = "sha", IsRequired = true)]
        public string SHA { get; set; }
        /// <summary>
        /// Data-contract deserialization skips constructors and initializers, so a record without
        /// "files" leaves this null, which HasFileInfo checks.
        /// </summary>
        [DataMemberAttribute(Name = "files", IsRequired = false)]
        public IEnumerable<FileItem> Files { get; set; } = new List<FileItem>();
        [DataMemberAttribute(Name = "date", IsRequired = true)]
        public string CommitDate
        {
            // Formats Date in "o" form, for example 2020-01-02T03:04:05.0000000Z for a UTC value.
            get { return $"{Date:o}"; }

            // RoundtripKind keeps the Kind that the text implies: a trailing Z gives Utc, an
            // offset gives Local, and no zone gives Unspecified.
            set { Date = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind); }
        }
        [DataMemberAttribute(Name = "message", IsRequired = true)]
        public string Message { get; set; }
        [DataMemberAttribute(Name = "parents", IsRequired = false)]
        public IEnumerable<ParentCommit> Parents { get; set; } = new List<ParentCommit>();
        [DataMemberAttribute(Name = "url", IsRequired = true)]
        public string URL { get; set; }
        #endregion

        #region Inferred Properties
        public string ShortId
        {
            // Abbreviate throws when SHA is null or shorter than seven characters.
            get { return SHA.Abbreviate(); }
        }
        /// <summary>
        /// Not a data member, so JSON fills it only through the CommitDate setter.
        /// </summary>
        public DateTime Date { get; set; }
        public bool HasFileInfo
        {
            get { return Files != null && Files.Count() > 0; }
        }
        public bool ModifiesCSharpFile
        {
            get
            {
                if (HasFileInfo)
                {
                    // Blank names are skipped before IsCSharpFile, which throws on null.
                    return Files.Count(f => !string.IsNullOrWhiteSpace(f.FileName) && f.FileName.IsCSharpFile()) > 0;
                }

                return false;
            }
        }
        #endregion

        #region Object overrides
        protected static bool AreEqual(Commit a, Commit b)
        {
            // Only the SHA counts, so two records with the same SHA are equal even if their
            // messages differ.
            return (a.SHA == b.SHA);
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a subclass instance never equals a plain
            // Commit.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return AreEqual(this, (Commit)obj);
        }
        public override int GetHashCode()
        {
            // Uses the SHA hash to stay consistent with AreEqual; a null SHA throws here.
            return SHA.GetHashCode();
        }
        public static bool operator ==(Commit a, Commit b)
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
        public static bool operator !=(Commit a, Commit b)
        {
            return !(a == b);
        }
        public override string ToString()
        {
            return ShortId;
        }
        #endregion
    }
}
