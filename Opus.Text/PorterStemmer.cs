/*
 * Reduces an English word to a stem: porterStem lowers the word and hands it to processUsingSteps,
 * which passes the string through each suffix-rewriting step in a fixed order, each step taking
 * the previous step's output. Most rules are gated on the measure of the remaining stem.
 * measureWord gets that measure by turning the text into a sequence of Letter values with
 * categoriseWord and counting vowel-to-consonant changes in CountVowelConsonantPairs.
 * categoriseWord fills a shared reference cell as SeqModule.IterateIndexed walks the characters,
 * so the category of a 'y' depends on the character before it. The step methods keep no state of
 * their own and only build new strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

namespace Opus.Text
{
  public static partial class PorterStemmer
  {  
    /// <summary>
    /// One classified character: Vow and Cons carry the character, and EmptyLetter carries none and
    /// serves as the "no previous letter" start for CountVowelConsonantPairs. Equality and ordering
    /// go by case first, then by character, so two Letters are equal only when both match.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class Letter : IEquatable<Letter>, IStructuralEquatable, IComparable<Letter>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Every read of EmptyLetter returns this one object.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Letter _unique_EmptyLetter = new Letter._EmptyLetter();

      [DebuggerNonUserCode]
      internal Letter()
      {
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static Letter NewVow(char item) { return new Letter.Vow(item); }
      
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static Letter NewCons(char item) { return new Letter.Cons(item); }
      
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Letter EmptyLetter { get { return Letter._unique_EmptyLetter; } }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsEmptyLetter { get { return this is Letter._EmptyLetter; } }
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(Letter.EmptyLetterDebugView))]
      internal class _EmptyLetter : Letter
      {
        [DebuggerNonUserCode]
        internal _EmptyLetter()
        {
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsVow { get { return this is Letter.Vow; } }
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(Letter.VowDebugView))]
      public class Vow : Letter
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly char item;
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public char Item { [DebuggerNonUserCode] get { return this.item; } }
        [DebuggerNonUserCode]
        internal Vow(char item) { this.item = item; }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsCons { get { return this is Letter.Cons; } }
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof(Letter.ConsDebugView))]
      public class Cons : Letter
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly char item;
        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public char Item { [DebuggerNonUserCode]  get { return this.item; } }

        [DebuggerNonUserCode]
        internal Cons(char item) { this.item = item; }
      }

      /// <summary>
      /// Cons gives 2, Vow gives 1 and the empty case gives 0. CompareTo and Equals compare these
      /// numbers before looking at characters, so EmptyLetter sorts before every Vow and every Vow
      /// before every Cons.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public int Tag { [DebuggerNonUserCode] get {  int _tag;
        if(this is Letter.Cons) {
          _tag = 2;
        } else {
          _tag = this is Letter.Vow ? 1 : 0;
        }
        return _tag;
      } }
	  
      /// <summary>
      /// Text for the DebuggerDisplay attributes, produced by applying F#'s structured "%+0.8A"
      /// printf format to this value.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal virtual object __DebugDisplay() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Letter, string>>(new PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Letter, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }
      
      /// <summary>
      /// Different cases order by Tag difference, e.g. a Cons against a Vow gives 2 - 1 = 1. Within
      /// one case the chars compare by code, so Vow 'a' is below Vow 'e', and two empty letters
      /// compare equal. A null argument sorts below any letter.
      /// </summary>
      public int CompareTo(Letter obj)
      {
        if(this == null) {
          if(obj != null) {
            return -1;
          } else {
            return 0;
          }
        } else if(obj == null) {
          return 1;
        } else {
          int _tag = this.Tag;
          int tag = obj.Tag;
          if(_tag == tag) {
            if(this is Letter.Vow) {
              Letter.Vow item_1 = (Letter.Vow) this;
              Letter.Vow item_2 = (Letter.Vow) obj;
              char _item_12 = item_1.item;
              char _item_22 = item_2.item;
              if(_item_12 < _item_22) {
                return -1;
              } else if(_item_12 > _item_22) {
                return 1;
              } else {
                return 0;
              }
            } else if(this is Letter.Cons) {
              Letter.Cons item_1 = (Letter.Cons) this;
              Letter.Cons item_2 = (Letter.Cons) obj;
              char _item_12 = item_1.item;
              char _item_22 = item_2.item;
              if(_item_12 < _item_22) {
                return -1;
              } else if(_item_12 > _item_22) {
                return 1;
              } else {
                return 0;
              }
            } else {
              return 0;
            }
          } else {
            return _tag - tag;
          }
        }
      }

      /// <summary>
      /// The cast has no type check, so a non-Letter argument throws InvalidCastException; a null
      /// argument becomes a null Letter and yields 1.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((Letter) obj);
      }

      /// <summary>
      /// Same ordering as CompareTo(Letter); comp is never consulted, because the only payload is a
      /// char.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        Letter letter1 = (Letter) obj;
        if(this == null) {
          if(letter1 != null) {
            return -1;
          } else {
            return 0;
          }
        } else if(letter1 == null) {
          return 1;
        } else {
          int tag1 = this.Tag;
          int tag2 = letter1.Tag;
          if(tag1 == tag2) {
            if(this is Letter.Vow) {
              Letter.Vow item_1 = (Letter.Vow) this;
              Letter.Vow item_2 = (Letter.Vow) letter1;
              char _item_1 = item_1.item;
              char _item_2 = item_2.item;
              if(_item_1 < _item_2) {
                return -1;
              } else if(_item_1 > _item_2) {
                return 1;
              } else {
                return 0;
              }
            } else if(this is Letter.Cons) {
              Letter.Cons item_1 = (Letter.Cons) this;
              Letter.Cons item_2 = (Letter.Cons) letter1;
              char _item_1 = item_1.item;
              char _item_2 = item_2.item;
              if(_item_1 < _item_2) {
                return -1;
              } else if(_item_1 > _item_2) {
                return 1;
              } else {
                return 0;
              }
            } else {
              return 0;
            }
          } else {
            return tag1 - tag2;
          }
        }
      }

      /// <summary>
      /// Empty hashes to 0. Vow and Cons start from their Tag and mix in the char, so equal letters
      /// hash alike and the same char in different cases hashes differently. For Vow 'a' (97): 97
      /// &lt;&lt; 16 | 97 = 6357089, plus (1 &lt;&lt; 6) + (1 &gt;&gt; 2) = 64 gives 6357153, and
      /// adding -1640531527 gives -1634174374.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if(this != null) {
          int _result = 0;
          if(!(this is Letter._EmptyLetter)) {
            if(this is Letter.Vow) {
              Letter.Vow item = (Letter.Vow) this;
              _result = 1;
              int _item = item.item;
              _result = -1640531527 + ((_item << 16 | _item) + ((_result << 6) + (_result >> 2)));
            } else if(this is Letter.Cons) {
              Letter.Cons item = (Letter.Cons) this;
              _result = 2;
              int _item = item.item;
              _result = -1640531527 + ((_item << 16 | _item) + ((_result << 6) + (_result >> 2)));
            } else {
              _result = 0;
            }
          } else {
            _result = 0;
          }
          return _result;
        } else {
          return 0;
        }
      }

      /// <summary>
      /// Passes F#'s generic equality comparer to the overload above, which ignores it, so the hash
      /// agrees with Equals.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// A null or non-Letter obj gives false. Otherwise the cases must match and, for Vow and
      /// Cons, so must the chars, so a Vow and a Cons holding the same char are unequal.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if(this != null) {
          Letter letter1 = obj as Letter;
          if(letter1 != null) {
            int tag1 = this.Tag;
            int tag2 = letter1.Tag;
            if(tag1 == tag2) {
              if(this is Letter.Vow) {
                Letter.Vow item1 = (Letter.Vow) this;
                Letter.Vow item2 = (Letter.Vow) letter1;
                return item1.item == item2.item;
              } else if(this is Letter.Cons) {
                Letter.Cons item1 = (Letter.Cons) this;
                Letter.Cons item2 = (Letter.Cons) letter1;
                return item1.item == item2.item;
              } else {
                return true;
              }
            } else {
              return false;
            }
          } else {
            return false;
          }
        } else {
          if(obj == null) {
            return true;
          } else {
            return false;
          }
        }
      }

      public bool Equals(Letter obj)
      {
        if(this == null) {
          if(obj == null) {
            return true;
          } else {
            return false;
          }
        } else if(obj == null) {
          return false;
        } else {
          int tag1 = this.Tag;
          int tag2 = obj.Tag;
          if(tag1 == tag2) {
            if(this is Letter.Vow) {
              Letter.Vow item1 = (Letter.Vow) this;
              Letter.Vow item2 = (Letter.Vow) obj;
              return item1.item == item2.item;
            } else if(this is Letter.Cons) {
              Letter.Cons item1 = (Letter.Cons) this;
              Letter.Cons item2 = (Letter.Cons) obj;
              return item1.item == item2.item;
            } else {
              return true;
            }
          } else {
            return false;
          }
        }
      }

      /// <summary>
      /// Any non-Letter, including null, is unequal; Letters go to the structural Equals(Letter).
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        Letter letter1 = obj as Letter;
        if(letter1 != null) {
          return this.Equals(letter1);
        } else {
          return false;
        }
      }

      /// <summary>
      /// The three views below are the types named by DebuggerTypeProxy on each case; the debugger
      /// shows their members in place of the case's own fields.
      /// </summary>
      [SpecialName]
      [Serializable]
      internal class EmptyLetterDebugView
      {
        [DebuggerNonUserCode]
        public EmptyLetterDebugView(Letter._EmptyLetter obj)
        {
          this._obj = obj;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Letter._EmptyLetter _obj;
      }

      [SpecialName]
      [Serializable]
      internal class VowDebugView
      {
        [DebuggerNonUserCode]
        public VowDebugView(Letter.Vow obj)
        {
          this._obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public char Item
        {
          [DebuggerNonUserCode]
          get
          {
            return this._obj.item;
          }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Letter.Vow _obj;
      }

      [SpecialName]
      [Serializable]
      internal class ConsDebugView
      {
        [DebuggerNonUserCode]
        public ConsDebugView(Letter.Cons obj)
        {
          this._obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public char Item
        {
          [DebuggerNonUserCode]
          get
          {
            return this._obj.item;
          }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Letter.Cons _obj;
      }
    }

    /// <summary>
    /// Turns a letter back into its single character; EmptyLetter and null give the empty string.
    /// </summary>
    public static string letterToString(Letter l)
    {
      if (l is Letter.Vow) {
        return ((Letter.Vow)l).Item.ToString();
      }
      if (l is Letter.Cons) {
        return ((Letter.Cons)l).Item.ToString();
      } else {
        return "";
      }
    }

    /// <summary>
    /// True when no character fails isVowel, so the empty string also counts. Uppercase vowels and
    /// 'y' fail, so "ae" gives true while "AE" gives false.
    /// </summary>
    public static bool isVowelOnly(string s)
    {
      return !SeqModule.Exists<char>(new CharNotVowelPredicate(), s);
    }

    [Serializable]
    internal partial class CharNotVowelPredicate : FSharpFunc<char, bool>
    {
      internal CharNotVowelPredicate()
      {
      }
      public override bool Invoke(char c)
      {
        return !PorterStemmer.isVowel(c);
      }
    }

    /// <summary>
    /// Only the lower-case letters a, e, i, o and u are vowels; 'y' is decided by its position in
    /// categoriseWord.
    /// </summary>
    public static bool isVowel(char c)
    {
      // Case-sensitive, so 'A' is not a vowel; porterStem lowers words before any step relies on
      // this.
      return c == 'a' || c == 'e' || c == 'i' || c == 'o' || c == 'u';
    }

    /// <summary>
    /// Choice2Of2 holds a vowel and Choice1Of2 any other character.
    /// </summary>
    public static FSharpChoice<char, char> categoriseChar(char c)
    {
      // Callers here test only for Choice2Of2, i.e. "is a vowel".
      if (PorterStemmer.isVowel(c)) {
        return FSharpChoice<char, char>.NewChoice2Of2(c);
      } else {
        return FSharpChoice<char, char>.NewChoice1Of2(c);
      }
    }

    /// <summary>
    /// The measure m of a word, as counted by CountVowelConsonantPairs.
    /// </summary>
    public static int measureWord(string word)
    {
      // Starts with EmptyLetter as the previous letter and a score of 0, so the first letter never
      // scores on its own and an empty word gives 0. Example: "trouble" categorises as C C V V C C
      // V and scores once, at u→b, so m = 1; "oaten" (V V C V C) gives 2.
      return PorterStemmer.CountVowelConsonantPairs(PorterStemmer.categoriseWord(word), Letter.EmptyLetter, 0);
    }

    /// <summary>
    /// Handles a non-vowel at an index above 0, so reading position i - 1 stays in range. A 'y' or
    /// 'Y' right after a, e, i, o or u is a consonant, as in "toy". After any other character,
    /// including another 'y', it is a vowel, as in "sky". Every other character is appended as a
    /// consonant. The returned function does nothing when IterateIndexed later applies it to the
    /// character.
    /// </summary>
    internal static FSharpFunc<char, Unit> CategoriseLetterAt(IEnumerable<char> w, FSharpRef<IEnumerable<Letter>> categorised, int i, char c, Unit unitVar)
    {
      if(c == 'y' || c == 'Y') {
        char previousChar = SeqModule.Item<char>(i - 1, w);
        FSharpChoice<char, char> previousCategory = PorterStemmer.categoriseChar(previousChar);
        if(previousCategory is FSharpChoice<char, char>.Choice2Of2) {
          categorised.contents = SeqModule.Append<Letter>(categorised.contents, (FSharpList<Letter>.Cons(Letter.NewCons(c), FSharpList<Letter>.Empty)));
          return new ConsonantAfterVowelStep();
        }
        categorised.contents = SeqModule.Append<Letter>(categorised.contents, (FSharpList<Letter>.Cons(Letter.NewVow(c), FSharpList<Letter>.Empty)));
        return new YAsVowelStep();
      }
      categorised.contents = SeqModule.Append<Letter>(categorised.contents, (FSharpList<Letter>.Cons(Letter.NewCons(c), FSharpList<Letter>.Empty)));
      return new ConsonantStep();
    }

    /// <summary>
    /// Each index appends exactly one letter to the ref cell, in order, so the result has one
    /// Letter per input character and its positions line up with the string. An empty input yields
    /// an empty sequence.
    /// </summary>
    public static IEnumerable<Letter> categoriseWord(IEnumerable<char> w)
    {
      FSharpRef<IEnumerable<Letter>> categorised = new FSharpRef<IEnumerable<Letter>>(SeqModule.Empty<Letter>());
      SeqModule.IterateIndexed<char>(new CategoriseAtIndex(w, categorised), w);
      return categorised.contents;
    }

    /// <summary>
    /// This class and the four after it are the functions handed back to IterateIndexed after a
    /// letter is appended. Each ignores its character and returns unit, so which one is returned
    /// does not change the result.
    /// </summary>
    [Serializable]
    internal class VowelCategoryStep : FSharpFunc<char, Unit>
    {
      internal VowelCategoryStep()
      {
      }
      public override Unit Invoke(char _arg1)
      {
        return null;
      }
    }

    [Serializable]
    internal class FirstConsonantStep : FSharpFunc<char, Unit>
    {
      internal FirstConsonantStep()
      {
      }
      public override Unit Invoke(char _arg1)
      {
        return null;
      }
    }

    [Serializable]
    internal class ConsonantAfterVowelStep : FSharpFunc<char, Unit>
    {
      internal ConsonantAfterVowelStep()
      {
      }
      public override Unit Invoke(char _arg1)
      {
        return null;
      }
    }

    [Serializable]
    internal class YAsVowelStep : FSharpFunc<char, Unit>
    {
      internal YAsVowelStep()
      {
      }
      public override Unit Invoke(char _arg1)
      {
        return null;
      }
    }

    [Serializable]
    internal class ConsonantStep : FSharpFunc<char, Unit>
    {
      internal ConsonantStep()
      {
      }
      public override Unit Invoke(char _arg1)
      {
        return null;
      }
    }

    [Serializable]
    internal class CategoriseAtIndex : FSharpFunc<int, FSharpFunc<char, Unit>>
    {
      /// <summary>
      /// The word being categorised; Invoke reads characters from it by index.
      /// </summary>
      public IEnumerable<char> Source;
      /// <summary>
      /// The ref cell shared with categoriseWord; each Invoke replaces its contents with the
      /// sequence extended by one letter.
      /// </summary>
      public FSharpRef<IEnumerable<PorterStemmer.Letter>> categorised;
      internal CategoriseAtIndex(IEnumerable<char> w, FSharpRef<IEnumerable<Letter>> categorised)
      {
        this.Source = w;
        this.categorised = categorised;
      }
      /// <summary>
      /// IterateIndexed calls this with the index, and the appending happens here; the character is
      /// re-read from Source rather than taken from the later call. Vowels become Vow. A non-vowel
      /// at index 0 becomes Cons even when it is 'y', as in "yes". Any other non-vowel goes to
      /// CategoriseLetterAt.
      /// </summary>
      public override FSharpFunc<char, Unit> Invoke(int i)
      {
        char c = SeqModule.Item<char>(i, Source);
        FSharpChoice<char, char> category = PorterStemmer.categoriseChar(c);
        if(category is FSharpChoice<char, char>.Choice2Of2) {
          char item = ((FSharpChoice<char, char>.Choice2Of2) category).Item;
          categorised.contents = SeqModule.Append<Letter>(categorised.contents, (FSharpList<Letter>.Cons( Letter.NewVow(item), FSharpList<Letter>.Empty)));
          return new VowelCategoryStep();
        } else {
          if(i == 0) {
            categorised.contents = SeqModule.Append<Letter>(categorised.contents, (FSharpList<Letter>.Cons(Letter.NewCons(c), FSharpList<Letter>.Empty)));
            return new FirstConsonantStep();
          } else {
            return PorterStemmer.CategoriseLetterAt(Source, categorised, i, c, null);
          }
        }
      }
    }

    /// <summary>
    /// Walks the sequence once, adding 1 each time a Vow is directly followed by a Cons.
    /// previousLetter moves forward at every letter, and the score is returned when the sequence
    /// runs out. The loop stands in for recursion, with Skip dropping the head on each pass.
    /// </summary>
    internal static int CountVowelConsonantPairs(IEnumerable<Letter> curWord, Letter previousLetter, int curScore)
    {
      while(true) {
        if(SeqModule.IsEmpty<Letter>(curWord)) {
          return curScore;
        } else {
          Letter curLetter = SeqModule.Head<Letter>(curWord);
          if(previousLetter is Letter.Vow) {
            if(curLetter is Letter.Cons) {
              previousLetter = curLetter;
              curScore = curScore + 1;
              curWord = SeqModule.Skip<Letter>(1, curWord);
              continue;
            }
          }
          previousLetter = curLetter;
          curWord = SeqModule.Skip<Letter>(1, curWord);
        }
      }
    }

    /// <summary>
    /// Counts a 'y' categorised as a vowel, so the letters of "sky" contain a vowel although it has
    /// none of a, e, i, o or u.
    /// </summary>
    internal static bool ContainsVowel(IEnumerable<Letter> st)
    {
      return SeqModule.Exists<Letter>(new VowelLetterPredicate(), st);
    }

    [Serializable]
    internal class VowelLetterPredicate : FSharpFunc<Letter, bool>
    {
      internal VowelLetterPredicate()
      {
      }
      public override bool Invoke(Letter l)
      {
        return l is Letter.Vow;
      }  
    }

    /// <summary>
    /// Used by steps 1b and 1c on the stem left after a suffix is cut. Null or empty gives false,
    /// as does "b", the stem of "by".
    /// </summary>
    internal static bool StringContainsVowel(string s)
    {
      if(string.IsNullOrEmpty(s)) {
        return false;
      } else {
        return PorterStemmer.ContainsVowel(PorterStemmer.categoriseWord(s));
      }
    }

    /// <summary>
    /// True when the last two letters are both consonants and the same character, e.g. "hopp" or
    /// "fall" but not "hopt" or "hoee". Categories are used rather than isVowel because a 'y' can
    /// count as a vowel.
    /// </summary>
    internal static bool EndsWithDoubleConsonant(string word)
    {
      if(string.IsNullOrEmpty(word)) {
        return false;
      } else {
        IEnumerable<Letter> letters = PorterStemmer.categoriseWord(word);
        int len = SeqModule.Length<Letter>(letters);
        Letter letter1 = SeqModule.Item<Letter>(len - 2, letters);
        if(letter1 is Letter.Cons) {
          char item1 = ((Letter.Cons) letter1).Item;
          Letter letter2 = SeqModule.Item<Letter>(len - 1, letters);
          if(letter2 is Letter.Cons) {
            if(item1 == ((Letter.Cons) letter2).Item) {
              return true;
            } else {
              return false;
            }
          } else {
            return false;
          }
        } else {
          return false;
        }
      }
    }

    /// <summary>
    /// True when the last three letters run consonant, vowel, consonant and the last one is not
    /// 'w', 'x' or 'y', e.g. "hop" but not "how" or "hoop". Fewer than three letters gives false.
    /// Here len is the last index, not the length.
    /// </summary>
    internal static bool EndsWithCvc(string word)
    {
      if(string.IsNullOrEmpty(word)) {
        return false;
      } else {
        IEnumerable<Letter> letters = PorterStemmer.categoriseWord(word);
        int length = SeqModule.Length<Letter>(letters);
        if(length < 3) {
          return false;
        } else {
          int len = length - 1;
          if(SeqModule.Item<Letter>(len - 2, letters) is Letter.Cons) {
            if(SeqModule.Item<Letter>(len - 1, letters) is Letter.Vow) {
              Letter letter = SeqModule.Item<Letter>(len, letters);
              if(letter is Letter.Cons) {
                char item = ((Letter.Cons)letter).Item;
                if(item == 'w') {
                  return false;
                } else { 
                  if(item != 'x') {
                    return item != 'y';
                  } else { 
                    return false;
                  }
                }
              } else { 
                return false;
              }
            } else { 
              return false;
            }
          } else { 
            return false;
          }
        }
      }
    }

    /// <summary>
    /// Tidies the stem left by step 1b and applies only the first rule that matches. "at", "bl" or
    /// "iz" gain an 'e' ("conflat" → "conflate"). A doubled consonant other than l, s or z loses
    /// one ("hopp" → "hop"), while "fall" stays. A stem with m = 1 ending consonant-vowel-consonant
    /// gains an 'e' ("hop" → "hope"). Thus "hopping" ends as "hop" but "hoping" as "hope".
    /// </summary>
    internal static string RestoreEAfterSuffixRemoval(string word)
    {
      int wLen = word.Length;

      if (word.EndsWith("at") || word.EndsWith("bl") || word.EndsWith("iz"))  {
        return word + "e";
      } else if (EndsWithDoubleConsonant(word) && !(word[wLen - 1] == 'l' || word[wLen - 1] == 's' || word[wLen - 1] == 'z')) {
        return word.Substring(0, wLen - 1);
      } else if (measureWord(word) == 1 && EndsWithCvc(word)) {
        return word + "e";
      } else {
        return word;
      }

    }

    /// <summary>
    /// Step 1c: "happy" becomes "happi" because "happ" holds a vowel, while "by" stays because "b"
    /// does not.
    /// </summary>
    internal static string ReplaceTerminalYWithI(string word)
    {
      int wLen = word.Length;
      if (1 < wLen && word[wLen - 1] == 'y' && StringContainsVowel(word.Substring(0, wLen - 1))) {
        return word.Substring(0, wLen - 1) + "i";
      } else {
        return word;
      }
    }

    /// <summary>
    /// Last link of the step 2 chain; wLen is the original length passed down from
    /// ApplyAtionalSuffix. A rule whose stem fails m &gt; 0 falls through to the next rule, and the
    /// word is returned unchanged at the end. Examples: "callousness" → "callous", "formaliti" →
    /// "formal", "sensitiviti" → "sensitive", "sensibiliti" → "sensible", "analogi" → "analog".
    /// </summary>
    internal static string ApplyNessAndItiSuffixes(string word, int wLen, Unit unitVar)
    {
      if (word.EndsWith("ousness")  && 0 < measureWord(word.Substring(0, wLen - 7))) {
        return word.Substring(0, wLen - 4);
      } else if (word.EndsWith("aliti")  && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 3);
      } else if (word.EndsWith("iviti")  && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 3) + "e";
      } else if (word.EndsWith("biliti")  && 0 < measureWord(word.Substring(0, wLen - 6))) {
        return word.Substring(0, wLen - 5) + "le";
      } else if (word.EndsWith("logi")  && 0 < measureWord(word.Substring(0, wLen - 4))) {
        return word.Substring(0, wLen - 1);
      } else {
        return word;
      }
    }

    /// <summary>
    /// Fourth link of step 2; a failed rule falls through and the rest go to
    /// ApplyNessAndItiSuffixes. Examples: "predication" → "predicate" (stem "predic", m = 2),
    /// "operator" → "operate", "feudalism" → "feudal", "decisiveness" → "decisive", "hopefulness" →
    /// "hopeful".
    /// </summary>
    internal static string ApplyAtorAndFulnessSuffixes(string word, int wLen, Unit unitVar)
    {
      if (word.EndsWith("ation")  && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 3) + "e";
      } else if (word.EndsWith("ator")  && 0 < measureWord(word.Substring(0, wLen - 4))) {
        return word.Substring(0, wLen - 2) + "e";
      } else if (word.EndsWith("alism")  && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 3);
      } else if (word.EndsWith("iveness")  && 0 < measureWord(word.Substring(0, wLen - 7))) {
        return word.Substring(0, wLen - 4);
      } else if (word.EndsWith("fulness")  && 0 < measureWord(word.Substring(0, wLen - 7))) {
        return word.Substring(0, wLen - 4);
      } else {
        return PorterStemmer.ApplyNessAndItiSuffixes(word, wLen, null);
      }
    }

    /// <summary>
    /// Third link of step 2. Examples: "radicalli" → "radical", "differentli" → "different",
    /// "vileli" → "vile", "analogousli" → "analogous". "ization" is tried here, before "ation" in
    /// the next link, so "normalization" becomes "normalize" (stem "normal", m = 2) rather than
    /// matching "ation".
    /// </summary>
    internal static string ApplyAlliAndIzationSuffixes(string word, int wLen, Unit unitVar)
    {
      if (word.EndsWith("alli")  && 0 < measureWord(word.Substring(0, wLen - 4))) {
        return word.Substring(0, wLen - 2);
      } else if (word.EndsWith("entli")  && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 2);
      } else if (word.EndsWith("eli") && 0 < measureWord(word.Substring(0, wLen - 3))) {
        return word.Substring(0, wLen - 2);
      } else if (word.EndsWith("ousli")  && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 2);
      } else if (word.EndsWith("ization") && 0 < measureWord(word.Substring(0, wLen - 7))) {
        return word.Substring(0, wLen - 5) + "e";
      } else {
        return PorterStemmer.ApplyAtorAndFulnessSuffixes(word, wLen, null);
      }
    }

    /// <summary>
    /// Second link of step 2. A matching "tional" whose stem fails m &gt; 0 returns the word and
    /// ends the step, whereas the later suffixes fall through. Examples: "conditional" →
    /// "condition" (stem "condi", m = 1), "valenci" → "valence", "hesitanci" → "hesitance",
    /// "digitizer" → "digitize", "possibli" → "possible".
    /// </summary>
    internal static string ApplyTionalAndEnciSuffixes(string word, int wLen, Unit unitVar)
    {
      if (word.EndsWith("tional")) {
        if (0 < measureWord(word.Substring(0, wLen - 6))) { return word.Substring(0, wLen - 2); }
        return word;
      } else if (word.EndsWith("enci") && 0 < measureWord(word.Substring(0, wLen - 4))) {
        return word.Substring(0, wLen - 1) + "e";
      } else if (word.EndsWith("anci") && 0 < measureWord(word.Substring(0, wLen - 4))) {
        return word.Substring(0, wLen - 1) + "e";
      } else if (word.EndsWith("izer") && 0 < measureWord(word.Substring(0, wLen - 4))) {
        return word.Substring(0, wLen - 1);
      } else if (word.EndsWith("bli") && 0 < measureWord(word.Substring(0, wLen - 3))) {
        return word.Substring(0, wLen - 1) + "e";
      } else {
        return PorterStemmer.ApplyAlliAndIzationSuffixes(word, wLen, null);
      }
    }

    /// <summary>
    /// Entry to step 2; words under four letters skip the whole chain. "ational" is tested before
    /// "tional" because any word ending with the first also ends with the second. "relational" has
    /// stem "rel" with m = 1 and becomes "relate", where the "tional" rule would give "relation".
    /// "rational" has stem "r" with m = 0, so it returns unchanged and "tional" is never tried.
    /// </summary>
    internal static string ApplyAtionalSuffix(string word)
    {
      int wLen = word.Length;
      if (wLen < 4) {
        return word;
      } else if (word.EndsWith("ational")) {
        if (0 < measureWord(word.Substring(0, wLen - 7))) { return word.Substring(0, wLen - 5) + "e"; }
        return word;
      } else {
        return ApplyTionalAndEnciSuffixes(word, wLen, null);
      }
    }

    /// <summary>
    /// Step 1a: "sses" becomes "ss", "ies" becomes "i", "ss" stays and a final "s" is dropped.
    /// </summary>
    internal static string RemovePluralSuffix(string word)
    {
      int wLen = word.Length;
      // Order matters: "caresses" → "caress" and "ponies" → "poni" are caught before the "ss" and
      // "s" tests, "caress" stays, and "cats" → "cat".
      if (word.EndsWith("sses") || word.EndsWith("ies")) {
        return word.Substring(0, wLen - 2);
      } else if (word.EndsWith("ss")) {
        return word;
      } else if (word.EndsWith("s")) {
        return word.Substring(0, wLen - 1);
      } else {
        return word;
      }
    }

    /// <summary>
    /// Step 1b: "eed" becomes "ee" when m &gt; 0; "ed" and "ing" are dropped when the stem holds a
    /// vowel, and the stem is then tidied by RestoreEAfterSuffixRemoval.
    /// </summary>
    internal static string RemoveEdAndIngSuffixes(string word)
    {
      int wLen = word.Length;
      // A matching "eed" that fails m > 0 returns the word without trying "ed", so "feed" stays
      // while "agreed" → "agree" (stem "agr", m = 1).
      if (word.EndsWith("eed")) {
        if (0 < measureWord(word.Substring(0, wLen - 3))) { return word.Substring(0, wLen - 1); }
        return word;
      } else if (word.EndsWith("ed") && StringContainsVowel(word.Substring(0, wLen - 2))) {
        return RestoreEAfterSuffixRemoval(word.Substring(0, wLen - 2));
      } else if (word.EndsWith("ing") && StringContainsVowel(word.Substring(0, wLen - 3))) {
        return RestoreEAfterSuffixRemoval(word.Substring(0, wLen - 3));
      } else {
        return word;
      }
    }

    /// <summary>
    /// Step 3: each suffix is replaced only when the stem left after removing it has m &gt; 0.
    /// </summary>
    internal static string ApplyIcateAndNessSuffixes(string word)
    {
      int wLen = word.Length;
      // A rule whose stem fails falls through to the next. Examples: "triplicate" → "triplic",
      // "formative" → "form", "formalize" → "formal", "electriciti" → "electric", "electrical" →
      // "electric", "hopeful" → "hope", "goodness" → "good".
      if (word.EndsWith("icate") && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 3);
      } else if (word.EndsWith("ative") && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 5);
      } else if (word.EndsWith("alize") && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 3);
      } else if (word.EndsWith("iciti") && 0 < measureWord(word.Substring(0, wLen - 5))) {
        return word.Substring(0, wLen - 3);
      } else if (word.EndsWith("ical") && 0 < measureWord(word.Substring(0, wLen - 4))) {
        return word.Substring(0, wLen - 2);
      } else if (word.EndsWith("ful") && 0 < measureWord(word.Substring(0, wLen - 3))) {
        return word.Substring(0, wLen - 3);
      } else if (word.EndsWith("ness") && 0 < measureWord(word.Substring(0, wLen - 4))) {
        return word.Substring(0, wLen - 4);
      } else {
        return word;
      }
    }

    /// <summary>
    /// Step 4's suffixes, in the order they are tried; "ement" comes before "ment" and "ent".
    /// </summary>
    internal static readonly string[] ResidualSuffixes = { "al", "ance", "ence", "er", "ic", "able", "ible", "ant", "ement", "ment", "ent", "ion", "ou", "ism", "ate", "iti", "ous", "ive", "ize" };

    /// <summary>
    /// Step 4: the first suffix that the word ends with is dropped when the stem has m &gt; 1, and
    /// "ion" only after 's' or 't'. A suffix that matches but fails its test ends the step.
    /// </summary>
    internal static string RemoveResidualSuffix(string word)
    {
      // "replacement" matches "ement" and its stem "replac" has m = 2, so "replac" is returned.
      // "cement" matches "ement" with stem "c" (m = 0), so it stays and "ment" is never tried.
      foreach (string suffix in ResidualSuffixes) {
        if (word.EndsWith(suffix)) {
          string stem = word.Substring(0, word.Length - suffix.Length);
          // True for every suffix but "ion"; "ion" also needs the stem to end in 's' or 't', so
          // "adoption" → "adopt" while "onion" stays.
          bool ionAfterSOrT = suffix != "ion" || stem.EndsWith("s") || stem.EndsWith("t");
          if (ionAfterSOrT && 1 < measureWord(stem)) { return stem; }
          return word;
        }
      }
      return word;
    }

    /// <summary>
    /// Step 5: a final 'e' is dropped when m &gt; 1, or when m = 1 and the stem does not end
    /// consonant-vowel-consonant; then a final "ll" becomes "l" when m &gt; 1.
    /// </summary>
    internal static string TidyUpEnding(string word)
    {
      // "probate" → "probat" (m = 2). "rate" keeps its 'e' because "rat" has m = 1 and ends
      // consonant-vowel-consonant. "cease" → "ceas" because "ceas" ends vowel-vowel-consonant.
      if (word.EndsWith("e")) {
        string stem = word.Substring(0, word.Length - 1);
        int m = measureWord(stem);
        if (1 < m || (m == 1 && !EndsWithCvc(stem))) { word = stem; }
      }
      // Runs on the word as left by the 'e' rule: "controll" (m = 2) → "control", while "roll" (m
      // = 1) stays.
      if (word.EndsWith("ll") && 1 < measureWord(word)) {
        return word.Substring(0, word.Length - 1);
      } else {
        return word;
      }
    }

    /// <summary>
    /// Runs the steps in order: 1a, 1b, 1c, 2, 3, 4 and 5.
    /// </summary>
    public static string processUsingSteps(string word)
    {
      // Example: "generalizations" → "generalization" (1a), unchanged by 1b and 1c, → "generalize"
      // (2), → "general" (3), → "gener" (4), and step 5 leaves "gener".
      string step1 = ReplaceTerminalYWithI(RemoveEdAndIngSuffixes(RemovePluralSuffix(word)));
      string step3 = ApplyIcateAndNessSuffixes(ApplyAtionalSuffix(step1));
      return TidyUpEnding(RemoveResidualSuffix(step3));
    }

    public static FSharpOption<string> porterStem(string word)
    {
      // Null or empty gives null, which F# reads as None; every other input gives Some.
      if (string.IsNullOrEmpty(word)) { return null; }
      // Single characters come back exactly as given, without lowering.
      if (word.Length < 2) { return FSharpOption<string>.Some(word); }
      // Runs on the original casing, so "ae" is returned as is while "AE" goes on to be lowered.
      if (PorterStemmer.isVowelOnly(word) == true) {
        return FSharpOption<string>.Some(word);
      }
      string lowered = word.ToLowerInvariant();
      // A two-letter word of a vowel plus 'y', such as "ay", is returned lowered without running
      // the steps.
      if ((2 == lowered.Length) && ('y' == lowered[1]) && isVowel(lowered[0])) {
        return FSharpOption<string>.Some(lowered);
      } else {
        return FSharpOption<string>.Some(PorterStemmer.processUsingSteps(lowered));
      }
    }
  }
}
