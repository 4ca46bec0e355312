using Opus.Text;
using Opus.Text.TfIdf;
using System.Collections.Generic;
using Xunit;

namespace Amalgam.Tests
{
    public class TextTests
    {
        // The stems that the issue lists, then one pair for each rule of steps 1b, 3, 4 and 5:
        // "eed" only when m > 0, the e restored after "ed", "ion" only after t, "ement" before
        // "ment", a final e kept after an m = 1 CVC stem, a final "ll" made single.
        [Theory]
        [InlineData("caresses", "caress")]
        [InlineData("ponies", "poni")]
        [InlineData("hopping", "hop")]
        [InlineData("relational", "relat")]
        [InlineData("generalizations", "gener")]
        [InlineData("happy", "happi")]
        [InlineData("agreed", "agre")]
        [InlineData("feed", "feed")]
        [InlineData("conflated", "conflat")]
        [InlineData("filing", "file")]
        [InlineData("hopeful", "hope")]
        [InlineData("adoption", "adopt")]
        [InlineData("replacement", "replac")]
        [InlineData("controlling", "control")]
        [InlineData("rate", "rate")]
        [InlineData("cease", "ceas")]
        public void PorterStemGivesTheStem(string word, string stem)
        {
            Assert.Equal(stem, PorterStemmer.porterStem(word).Value);
        }

        [Fact]
        public void PorterStemOfAnEmptyStringIsNone()
        {
            Assert.Null(PorterStemmer.porterStem(""));
        }

        private static Document Doc(string name, params string[] terms)
        {
            var counts = new Dictionary<string, int>();
            foreach (var t in terms)
            {
                counts[t] = counts.TryGetValue(t, out int n) ? n + 1 : 1;
            }
            return new Document(name, counts);
        }

        [Fact]
        public void SimilarityIsTheCosineOfTfIdfVectors()
        {
            var parser = Doc("parser", "parse", "token", "token");
            var lexer = Doc("lexer", "scan", "digit");
            var corpus = new Corpus(new IDocument[] { parser, lexer });
            var query = Doc("query", "token", "crash");

            // idf(token) = ln(3/2) + 1, idf(crash) = ln(3/1) + 1 (no document holds it), idf(parse)
            // = ln(3/2) + 1; tf is occurrences over TermCount.
            double held = System.Math.Log(1.5) + 1, unheld = System.Math.Log(3) + 1;
            double p1 = held / 3, p2 = 2 * held / 3, q1 = held / 2, q2 = unheld / 2;
            double expected = p2 * q1 / (System.Math.Sqrt(p1 * p1 + p2 * p2) * System.Math.Sqrt(q1 * q1 + q2 * q2));
            Assert.Equal(expected, corpus.Similarity(parser, query), 10);
            Assert.Equal(expected, corpus.Similarity(query, parser), 10);
            Assert.Equal(0.0, corpus.Similarity(lexer, query));
            Assert.Equal(0.0, corpus.Similarity(Doc("empty"), query));
            Assert.Equal(1, corpus.NumberOfDocumentsContaining("token"));
        }
    }
}
