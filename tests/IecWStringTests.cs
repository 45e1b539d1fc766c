/*
 * Tests of the IEC wide-string operations on IecWString80 buffers. Insert, Remove, Replace, Left,
 * Right and Substring either change the string in place or write into a separate result. A false
 * return marks a position out of range or a result cut short at its capacity. Capacity is lowered
 * by setting m_cap directly. The last tests cover appending into a result that is also an operand,
 * and the placeholder formatter.
 */
using System.Iec61131Lib;
using Xunit;

namespace Eclr.Tests
{
    public class IecWStringTests
    {
        [Fact]
        public void InsertAndRemoveWorkInPlaceAndFailWithoutChangeOutOfRange()
        {
            IecWString80 s = new IecWString80("helloworld");
            IecWString80 space = new IecWString80(", ");
            // Inserting at 5 puts the text before the sixth character. Position 13 lies beyond the
            // 12 characters of "hello, world", so that insert fails.
            Assert.True(s.s.Insert(5, ref space.s));
            Assert.Equal("hello, world", s.ToString());
            Assert.False(s.s.Insert(13, ref space.s));
            Assert.True(s.s.Remove(5, 1));
            Assert.Equal("hello world", s.ToString());
            // Removing two characters from position 10 would run past the 11 characters, so the
            // call fails.
            Assert.False(s.s.Remove(10, 2));

            IecWString80 result = new IecWString80("");
            // With a result argument, the operation writes its output into result.
            Assert.True(s.s.Insert(0, ref space.s, ref result.s));
            Assert.Equal(", hello world", result.ToString());
            Assert.True(s.s.Remove(0, 6, ref result.s));
            Assert.Equal("world", result.ToString());
        }

        [Fact]
        public void InitFillsUpToTheCapacityAndANegativeCountEmpties()
        {
            IecWString80 s = new IecWString80("old");
            // With a capacity of 3, a fill of five characters stops at three. A negative count
            // empties the string and keeps the capacity.
            s.s.m_cap = 3;
            s.s.Init('x', 5);
            Assert.Equal("xxx", s.ToString());
            s.s.Init('x', -1);
            Assert.Equal(0, s.s.Length);
            Assert.Equal(3, s.s.MaxLength);
        }

        [Fact]
        public void ReplaceChangesEveryOccurrenceAndReportsTruncation()
        {
            IecWString80 s = new IecWString80("a-b-c");
            IecWString80 dash = new IecWString80("-");
            IecWString80 arrow = new IecWString80("=>");
            IecWString80 result = new IecWString80("");
            Assert.True(s.s.Replace(ref dash.s, ref arrow.s, ref result.s));
            Assert.Equal("a=>b=>c", result.ToString());

            // With room for only 4 characters, the result stops at "a=>b" and Replace answers
            // false.
            result.s.m_cap = 4;
            Assert.False(s.s.Replace(ref dash.s, ref arrow.s, ref result.s));
            Assert.Equal("a=>b", result.ToString());
            result.s.m_cap = 80;
            IecWString80 empty = new IecWString80("");
            Assert.True(s.s.Replace(ref empty.s, ref arrow.s, ref result.s));
            Assert.Equal("a-b-c", result.ToString());
            Assert.True(s.s.Replace(ref empty.s, ref empty.s));
            Assert.Equal("a-b-c", s.ToString());

            Assert.True(s.s.Replace(ref dash.s, ref arrow.s));
            Assert.Equal("a=>b=>c", s.ToString());
            // The overload with a position and a length puts the dash in place of the two
            // characters starting at position 1.
            Assert.True(s.s.Replace(ref dash.s, 1, 2));
            Assert.Equal("a-b=>c", s.ToString());
        }

        [Fact]
        public void SearchAndSubstrings()
        {
            IecWString80 s = new IecWString80("abcabc");
            IecWString80 bc = new IecWString80("bc");
            Assert.Equal(1, s.s.IndexOf(ref bc.s));
            // A start and a count limit the search window. From 2 across 4 characters, "bc" is
            // found at 4; across 2 characters the window holds only "ca", so nothing is found.
            Assert.Equal(4, s.s.IndexOf(ref bc.s, 2, 4));
            Assert.Equal(-1, s.s.IndexOf(ref bc.s, 2, 2));

            IecWString80 result = new IecWString80("");
            Assert.True(s.s.Left(2, ref result.s));
            Assert.Equal("ab", result.ToString());
            // Right takes the characters from the given position on, so 4 yields "bc". Position 7
            // lies past the six characters, so that call fails.
            Assert.True(s.s.Right(4, ref result.s));
            Assert.Equal("bc", result.ToString());
            Assert.False(s.s.Right(7, ref result.s));
            // Substring(1, 3) keeps three characters from position 1, in place.
            Assert.True(s.s.Substring(1, 3));
            Assert.Equal("bca", s.ToString());
        }

        [Fact]
        public void AppendIntoAnAliasedResult()
        {
            IecWString80 a = new IecWString80("head");
            IecWString80 b = new IecWString80("tail");
            // The result may be the same buffer as either operand, and both orders must still give
            // the joined text.
            Assert.True(a.s.Append(ref b.s, ref b.s));
            Assert.Equal("headtail", b.ToString());
            Assert.True(a.s.Append(ref b.s, ref a.s));
            Assert.Equal("headheadtail", a.ToString());

            IecWString80 small = new IecWString80("");
            small.s.m_cap = 6;
            // A result with room for 6 characters gets the first six and Append answers false.
            Assert.False(a.s.Append(ref b.s, ref small.s));
            Assert.Equal("headhe", small.ToString());
        }

        [Fact]
        public void FormatWritesIntegersTypeCodesAndFloats()
        {
            IecWString80 r = new IecWString80("");
            // D4 pads to four digits after the minus sign. Type code 7 gives 16#AB, and type code
            // 10 gives T#5 ms.
            Assert.True(r.s.Format("v={0:D4}", -7));
            Assert.Equal("v=-0007", r.ToString());
            IecWString80 f = new IecWString80("{0}");
            r.s.Format(ref f.s, 171u, 7);
            Assert.Equal("16#AB", r.ToString());
            r.s.Format(ref f.s, 5u, 10);
            Assert.Equal("T#5 ms", r.ToString());
            r.s.Format("{0:E3}", 1234.5);
            Assert.Equal("1.234E+03", r.ToString());
            // -0.25 lies exactly halfway between two one-decimal values and is expected to become
            // -0.2, as with printf.
            r.s.Format("{0:f1}", -0.25f);
            Assert.Equal("-0.2", r.ToString());
            r.s.Format("{0}", float.NaN);
            Assert.Equal("NaN", r.ToString());
            // A placeholder that is not an index is rejected with false.
            Assert.False(r.s.Format("{x}", 1));
        }
    }
}
