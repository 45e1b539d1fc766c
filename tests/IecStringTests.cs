/*
 * Tests of the IEC byte-string helpers on IecString80 buffers. They cover copying with and without
 * strict length checks, filling and appending up to the capacity, comparing text, and placeholder
 * formatting with IEC type codes and printf-style floats. They also cover joining numbers with a
 * delimiter, appending a value in a chosen form, and storing items in an IecStringCollection. The
 * Format helper returns null whenever a format is rejected, so a rejection can be asserted
 * directly.
 */
using System;
using System.Iec61131Lib;
using System.Reflection;
using Xunit;

namespace Eclr.Tests
{
    public class IecStringTests
    {
        /// <summary>
        /// The result starts as "old", which shows that a successful Format replaces the text
        /// rather than appending to it.
        /// </summary>
        static string Format(string format, uint value, int iecTypeCode)
        {
            IecString80 f = new IecString80(format);
            IecString80 r = new IecString80("old");
            return r.s.Format(ref f.s, value, iecTypeCode) ? r.ToString() : null;
        }

        [Fact]
        public void CopyTruncatesWhenLenientAndLogsTheTooShortErrorWhenStrict()
        {
            IecString80 src = new IecString80("0123456789");
            IecString80 dst = new IecString80("keep");
            // With maximumLength lowered to 4, the ten-character source no longer fits in the
            // target.
            dst.s.maximumLength = 4;

            // In the strict default mode, the target must stay "keep" and the error record must
            // appear in err.Text.
            using (ErrorCapture err = new ErrorCapture())
            {
                IecStringEx.Copy(ref src.s, ref dst.s);
                Assert.Equal("keep", dst.ToString());
                Assert.Contains("qualifier 0x8000 identifier 0x0012", err.Text);
            }

            // Passing false truncates the copy to the four places that fit, instead of failing.
            IecStringEx.Copy(ref src.s, ref dst.s, false);
            Assert.Equal("0123", dst.ToString());
            Assert.Equal(4, dst.s.currentLength);

            // A .NET string source is truncated the same way.
            IecStringEx.Copy("abcdefgh", ref dst.s);
            Assert.Equal("abcd", dst.ToString());
        }

        [Fact]
        public void InitAppendStopsAtTheCapacityAndEqualsComparesTheText()
        {
            // 77 filler characters leave room for three more, so "abcd" is cut to "abc". The
            // following Append of 'z' leaves the length at the capacity of 80.
            IecString80 s = new IecString80('x', 77);
            s.s.Append("abcd");
            Assert.Equal(new string('x', 77) + "abc", s.ToString());
            s.s.Append('z');
            Assert.Equal(80, s.s.currentLength);
            // A negative count empties the string but keeps its capacity.
            s.s.Init('y', -1);
            Assert.Equal(0, s.s.currentLength);
            Assert.Equal(80, s.s.maximumLength);

            IecString80 a = new IecString80("abc");
            IecString80 b = new IecString80("ab");
            // b reaches "abc" through Append, so the Equals checks show that the text is compared,
            // not the way it was built.
            b.s.Append('c');
            IecString80 c = new IecString80("abd");
            Assert.True(IecStringEx.Equals(ref a.s, ref b.s));
            Assert.False(IecStringEx.Equals(ref a.s, ref c.s));
        }

        [Fact]
        public void FormatWritesEachPlaceholderKind()
        {
            IecString80 r = new IecString80("");
            // Format returns true on success, and {0} writes a negative int in plain decimal.
            Assert.True(r.s.Format("v={0} ms", -42));
            Assert.Equal("v=-42 ms", r.ToString());
            r.s.Format("{0:D5}", 42);
            Assert.Equal("00042", r.ToString());
            r.s.Format("{0:X}/{0:x}", 255u);
            Assert.Equal("FF/ff", r.ToString());
            // 'A' goes in as its code 65. C3 writes it as a character padded on the left to a
            // width of three.
            Assert.Equal("  A", Format("{0:C3}", 'A', 7));
        }

        [Fact]
        public void FormatAppliesTheIecTypeCodes()
        {
            // Type codes 2 and 3 cut the value to 8 and 16 bits: 0x1ff gives 255 and 0x1ffff gives
            // 65535. Code 7 adds the 16# prefix only when no specifier is given, and codes 10 and
            // 11 add the T# ms and LT# ns forms, which D drops again.
            Assert.Equal("255", Format("{0}", 0x1ff, 2));
            Assert.Equal("65535", Format("{0}", 0x1ffff, 3));
            Assert.Equal("16#FF", Format("{0}", 255, 7));
            Assert.Equal("FF", Format("{0:X}", 255, 7));
            Assert.Equal("T#250 ms", Format("{0}", 250, 10));
            Assert.Equal("LT#250 ns", Format("{0}", 250, 11));
            Assert.Equal("250", Format("{0:D}", 250, 10));
        }

        [Fact]
        public void FormatRejectsABadPlaceholder()
        {
            // Each of these is rejected: an index other than 0, an unknown specifier, and C
            // without a width.
            Assert.Null(Format("{1}", 1, 0));
            Assert.Null(Format("{0:Q}", 1, 0));
            Assert.Null(Format("{0:C}", 65, 0));
        }

        [Fact]
        public void FormatWritesFloatsAsPrintfDoes()
        {
            IecString80 r = new IecString80("");
            // Exponents get two digits, as with printf. 2.345f rounds up to 2.35 because its value
            // as a double lies slightly above 2.345.
            r.s.Format("{0:E3}", 1234.5f);
            Assert.Equal("1.234E+03", r.ToString());
            r.s.Format("{0:e2}", 0.000123);
            Assert.Equal("1.23e-04", r.ToString());
            r.s.Format("{0:F2}", 2.345f);
            Assert.Equal("2.35", r.ToString());
            r.s.Format("", 1234.5);
            Assert.Equal("1.234500E+03", r.ToString());
            // NaN is written as "NaN".
            r.s.Format("{0}", double.NaN);
            Assert.Equal("NaN", r.ToString());
        }

        [Fact]
        public void ConcatJoinsNumbersWithTheDelimiter()
        {
            IecString80 r = new IecString80("");
            // The delimiter goes between the numbers only, never at the ends; this works for four
            // numbers and for three.
            r.s.Concat(192, 168, 0, 10, '.');
            Assert.Equal("192.168.0.10", r.ToString());
            IecString80 t = new IecString80("");
            t.s.Concat(1, 22, 333, '-');
            Assert.Equal("1-22-333", t.ToString());
        }

        [Fact]
        public void ToStringAppendsTheValueInTheSpecifiedForm()
        {
            IecString80 r = new IecString80("n=");
            // ToString appends to the existing "n=". D with 3 pads the magnitude to three digits
            // after the sign.
            r.s.ToString('D', -5, 3);
            Assert.Equal("n=-005", r.ToString());
            IecString80 h = new IecString80("");
            // A long argument keeps its bits above 32, so all nine hex digits of 0x1ABCDEF01
            // appear.
            h.s.ToString('x', 0x1ABCDEF01L);
            Assert.Equal("1abcdef01", h.ToString());
            IecString80 e = new IecString80("");
            // 12 is the width and 3 the precision. The nine characters of 1.234E+03 get three
            // leading spaces.
            e.s.ToString('E', 1234.5, 12, 3);
            Assert.Equal("   1.234E+03", e.ToString());
            IecString80 i = new IecString80("");
            // The upper-case conversion E also writes infinity in capitals.
            i.s.ToString('E', double.NegativeInfinity);
            Assert.Equal("-INF", i.ToString());
        }

        [Fact]
        public void StringCollectionStoresEachItemAsAnIecString()
        {
            IecStringCollection collection = new IecStringCollection(2);
            IecString80 item = new IecString80("second");
            // Items are stored by index, either from a .NET string or from an IEC string.
            collection.AddItem(0, "first");
            collection.AddItem(1, ref item.s);

            // The stored rows are read through reflection. Each row holds the 4-byte header, the
            // characters and a closing zero, which is why the second row is read from offset 4.
            byte[][] table = (byte[][])typeof(IecStringCollection)
                .GetField("iecStringTable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(collection);
            Assert.Equal(new byte[] { 5, 0, 5, 0, (byte)'f', (byte)'i', (byte)'r', (byte)'s', (byte)'t', 0 }, table[0]);
            Assert.Equal("second\0", System.Text.Encoding.ASCII.GetString(table[1], 4, 7));
        }
    }
}
