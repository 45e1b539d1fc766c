// The controller's memory, number-to-text and image-folder calls, with managed bodies for .NET.
// GetStackConsumption is a stand-in: .NET cannot measure a thread's stack.
using System;
using System.Globalization;
using System.IO;

namespace Eclr
{
    public static unsafe class Helper
    {
        /// <summary>
        /// Buffer.MemoryCopy copies as if through a temporary buffer, so overlapping ranges are
        /// right for both Copy and Move.
        /// </summary>
        public static void Copy(void* dst, void* src, uint bytes)
        {
            Buffer.MemoryCopy(src, dst, bytes, bytes);
        }

        public static void Move(void* dst, void* src, uint bytes)
        {
            Buffer.MemoryCopy(src, dst, bytes, bytes);
        }

        public static void Memset(void* dst, int value, uint bytes)
        {
            new Span<byte>(dst, (int)bytes).Fill((byte)value);
        }

        public static int Memcmp(void* left, void* right, uint bytes)
        {
            return new ReadOnlySpan<byte>(left, (int)bytes).SequenceCompareTo(new ReadOnlySpan<byte>(right, (int)bytes));
        }

        /// <summary>
        /// Compares two zero-terminated byte strings as unsigned bytes, like C's strcmp.
        /// </summary>
        public static int StrCmp(byte* left, byte* right)
        {
            while (*left != 0 && *left == *right)
            {
                left++;
                right++;
            }
            return *left - *right;
        }

        /// <summary>
        /// Writes at dst, zero-terminated, what C's printf writes for the spec
        /// %[width][.precision][l](E|e|f|F).
        /// </summary>
        public static void DtoS(byte* dst, byte* spec, double value)
        {
            int width = 0;
            int precision = 6;
            byte* p = spec + 1;
            while (*p >= '0' && *p <= '9')
                width = width * 10 + (*p++ - '0');
            if (*p == '.')
            {
                p++;
                precision = 0;
                while (*p >= '0' && *p <= '9')
                    precision = precision * 10 + (*p++ - '0');
            }
            if (*p == 'l')
                p++;
            char conversion = (char)*p;
            bool upper = conversion == 'E' || conversion == 'F';

            string text;
            if (double.IsInfinity(value))
            {
                text = value < 0 ? "-inf" : "inf";
                if (upper)
                    text = text.ToUpperInvariant();
            }
            else if (conversion == 'f' || conversion == 'F')
            {
                text = value.ToString("F" + precision, CultureInfo.InvariantCulture);
            }
            else
            {
                text = value.ToString(conversion + precision.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                // .NET writes three exponent digits, C at least two.
                int e = text.IndexOf(conversion);
                int exponent = int.Parse(text.Substring(e + 1), CultureInfo.InvariantCulture);
                text = text.Substring(0, e + 1) + (exponent < 0 ? "-" : "+") + Math.Abs(exponent).ToString("00", CultureInfo.InvariantCulture);
            }

            text = text.PadLeft(width);
            for (int i = 0; i < text.Length; i++)
                dst[i] = (byte)text[i];
            dst[text.Length] = 0;
        }

        /// <summary>
        /// printf takes a float as a double, so FtoS writes what DtoS writes for the same value.
        /// </summary>
        public static void FtoS(byte* dst, byte* spec, float value)
        {
            DtoS(dst, spec, value);
        }

        /// <summary>
        /// The image folder is the folder of the running program.
        /// </summary>
        public static bool ImageFileExist(string name)
        {
            return File.Exists(Path.Combine(AppContext.BaseDirectory, name));
        }

        /// <summary>
        /// Stand-in: always 0.
        /// </summary>
        public static int GetStackConsumption(int threadId)
        {
            return 0;
        }
    }
}
