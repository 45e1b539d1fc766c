using System;
using System.Runtime.InteropServices;
using Eclr;


namespace System.Iec61131Lib
{
    [StructLayout(LayoutKind.Sequential)]
    public partial struct IecWString
    {
        /// <summary>
        /// Capacity in characters. The methods clamp content to it, but a terminator may land at
        /// index m_cap, so one extra char of buffer is needed beyond it.
        /// </summary>
        public ushort m_cap;
        /// <summary>
        /// Number of characters in use. ToString, Equals and IndexOf read exactly this many chars
        /// and ignore anything after it.
        /// </summary>
        public ushort m_len;

        /// <summary>
        /// Copies value and cuts it silently at m_cap. For example, with capacity 5, "Hello World"
        /// stores "Hello" with length 5. A null value only sets the length to zero.
        /// </summary>
        public void Init(string value)
        {
            this.m_len = 0;
            if (value != null)
            {
                unsafe
                {
                    // Pins the managed string so its characters can be read through a raw pointer
                    // while the loop copies them.
                    fixed (char* pValue = value)
                    {
                        char* pBuf = this.GetChars();
                        int length = value.Length;
                        if (length > m_cap)
                        {
                            length = m_cap;
                        }
                        // Characters are copied one at a time, and the terminator is written after
                        // them at index length, which is at most m_cap.
                        for (int index = 0; index < length; index++)
                        {
                            *(pBuf + index) = *(pValue + index);
                        }
                        *(pBuf + length) = '\0';
                        m_len = (ushort)length;
                    }
                }
            }

        }

        /// <summary>
        /// Goes through Copy. With throwStringException true, a literal longer than m_cap is not
        /// copied: SetErrorOutputStringTooShort is called, and the previous content and length stay
        /// as they were.
        /// </summary>
        public void Init(string literal, bool throwStringException)
        {
            IecWString.Copy(literal, ref this, throwStringException);
        }

        /// <summary>
        /// Fills with count copies of c, capped at m_cap. A zero or negative count gives an empty
        /// string.
        /// </summary>
        public void Init(char c, int count)
        {
            // Clamping happens before the ushort cast at the end, so a count such as 70000 cannot
            // wrap into a small length.
            if (count > m_cap)
            {
                count = m_cap;
            }
            else if (count < 0)
            {
                count = 0;
            }
            unsafe
            {
                char* pBuf = GetChars();
                for (int index = 0; index < count; index++)
                {
                    *(pBuf + index) = c;
                }
                *(pBuf + count) = '\0';
                this.m_len = (ushort)count;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return (this.m_len == 0);
            }
        }

        /// <summary>
        /// Writes the terminator at index 0 and resets the length. Characters after it stay in the
        /// buffer but lie beyond m_len; the capacity is unchanged.
        /// </summary>
        public void Empty()
        {
            unsafe
            {
                char* pBuf = this.GetChars();
                *pBuf = '\0';
                this.m_len = 0;
            }
        }

        public int Length
        {
            get
            {
                return this.m_len;
            }
        }

        /// <summary>
        /// Reports the capacity m_cap, not the number of free characters still available.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return this.m_cap;
            }
        }

        /// <summary>
        /// Builds a new managed string from the first m_len characters, so the result does not
        /// depend on the terminator being present.
        /// </summary>
        public override string ToString()
        {
            unsafe
            {
                return new string(this.GetChars(), 0, this.m_len);
            }
        }

        /// <summary>
        /// Unlike the managed-string overload, this one defaults throwStringException to true, so
        /// an oversized source reports an error instead of being truncated.
        /// </summary>
        public static void Copy(ref IecWString src, ref IecWString dst)
        {
            Copy(ref src, ref dst, true);
        }

        /// <summary>
        /// Example: src "ABCDEFG" (length 7) into a target of capacity 4 gives "ABCD" with length 4
        /// when throwStringException is false. When it is true, SetErrorOutputStringTooShort is
        /// called and dst keeps its old content and length.
        /// </summary>
        public static void Copy(ref IecWString src, ref IecWString dst, bool throwStringException)
        {
            unsafe
            {
                char* pSrc = src.GetChars();
                char* pDst = dst.GetChars();
                // The copy runs when truncation is allowed or when the source fits. The inner
                // clamp only changes anything in the first case.
                if (!throwStringException || (src.m_len <= dst.m_cap))
                {
                    int copyLength = src.m_len;
                    if (copyLength > dst.m_cap)
                    {
                        copyLength = dst.m_cap;
                    }
                    // Helper.Copy is given a byte count, hence the multiplication by sizeof(char).
                    // As in every call in this struct, the destination pointer is passed first.
                    Helper.Copy(pDst, pSrc, (uint)(copyLength * sizeof(char)));
                    *(pDst + copyLength) = '\0';
                    dst.m_len = (ushort)copyLength;
                }
                else
                {
                    IecStringEx.SetErrorOutputStringTooShort();
                }
            }
        }

        /// <summary>
        /// Defaults to truncation: a managed string longer than the capacity is cut and no error is
        /// reported.
        /// </summary>
        public static void Copy(string src, ref IecWString dst)
        {
            Copy(src, ref dst, false);
        }

        ///<summary>
        /// Copy a .NET string into this wstring
        ///</summary>
        public static void Copy(string src, ref IecWString dst, bool throwStringException)
        {
            // A null source empties dst rather than leaving its old content in place.
            if (src != null)
            {
                if (!throwStringException || (src.Length <= dst.m_cap))
                {
                    unsafe
                    {
                        char* pDst = dst.GetChars();
                        int length = src.Length;
                        if (length > dst.m_cap)
                        {
                            length = dst.m_cap;
                        }
                        fixed (char* pSrc = src)
                        {
                            Helper.Copy(pDst, pSrc, (uint)(length * sizeof(char)));
                        }
                        *(pDst + length) = '\0';
                        dst.m_len = (UInt16)length;
                    }
                }
                else
                {
                    IecStringEx.SetErrorOutputStringTooShort();
                }
            }
            else
            {
                dst.Empty();
            }
        }

        /// <summary>
        /// Replaces the reference held in dst with a new managed string built from src's first
        /// m_len characters.
        /// </summary>
        public static void Copy(ref IecWString src, ref string dst)
        {
            unsafe
            {
                dst = new string(src.GetChars(), 0, src.m_len);
            }

        }


        /// <summary>
        /// Reads src up to its first '\0' or until dst's capacity is reached, whichever comes
        /// first. For example, "AB\0" into capacity 10 gives length 2, and 20 non-zero chars into
        /// capacity 8 give the first 8. A null pointer empties dst. The source must stay readable
        /// up to one of these stopping points.
        /// </summary>
        public static unsafe void Copy(char *src, ref IecWString dst)
        {
            unsafe
            {
                char* pDst = dst.GetChars();
                if (src != null)
                {
                    // The counter is a ushort like m_len. It stops at m_cap, so it never exceeds
                    // the ushort range.
                    ushort i = 0;
                    for (; i < dst.m_cap; i++)
                    {
                        if (*(src + i) == '\0')
                        {
                            break;
                        }
                        else
                        {
                            *(pDst + i) = *(src + i);
                        }
                    }
                    *(pDst + i) = '\0';
                    dst.m_len = i;
                }
                else
                {
                    *pDst = '\0';
                    dst.m_len = 0;
                }
            }
        }


        /// <summary>
        /// Appends str's characters and returns false when not all of them fit; the part that fits
        /// is still appended.
        /// </summary>
        public unsafe bool Append(ref IecWString str)
        {
            return this.Append(str.GetChars(), str.m_len);
        }
        /// <summary>
        /// Concatenates this and str into result, checking by buffer address whether result shares
        /// storage with either operand.
        /// </summary>
        public bool Append(ref IecWString str, ref IecWString result)
        {
            unsafe
            {
                char* pSrc = this.GetChars();
                char* pStrBuf = str.GetChars();
                char* pResult = result.GetChars(); 
                // Result is this string itself, so str is appended in place and this's characters
                // stay where they are.
                if (pSrc == pResult)
                {
                    return Append(ref str);
                }
                else if (pStrBuf == pResult)
                {
                    // Result shares str's buffer and already holds str. Putting this in front with
                    // Insert avoids overwriting str before it is read. Insert changes nothing and
                    // returns false when the combined length exceeds the capacity.
                    return result.Insert(0, ref this);
                }
                else
                {
                    // Separate buffers: result is rebuilt from scratch. Each Append truncates
                    // silently, so the length check below decides success.
                    result.m_len = 0;
                    result.Append(pSrc, this.m_len);
                    result.Append(ref str);
                    bool bSuccess = true;
                    // Compares against the full sum. For example, "AB" + "CDE" into capacity 4
                    // gives "ABCD" and false.
                    if (result.m_len != (this.m_len + str.m_len))
                    {
                        bSuccess = false;
                    }
                    return bSuccess;
                }
            }
        }

        public void Append(char c)
        {
            this.Append(c, 1);
        }

        /// <summary>
        /// s must be non-null because its Length is read directly. Truncation here is silent, since
        /// the bool from the private Append is dropped.
        /// </summary>
        public void Append(string s)
        {
            int length = s.Length;
            unsafe
            {
                fixed (char* literal = s)
                {
                    this.Append(literal, (ushort)length);
                }
            }
        }

        /// <summary>
        /// Core copy for every char-pointer append. It copies at most the free space, writes the
        /// terminator, and returns false when it had to cut. For example, with capacity 10 and
        /// length 8, appending 5 copies 2, the length becomes 10, and false is returned.
        /// </summary>
        private unsafe bool Append(char* pSrc, ushort length)
        {
            bool bSuccess = true;
            // Relies on m_len not exceeding m_cap; otherwise the free space would be negative.
            int availableSpace = m_cap - m_len;
            if (length > availableSpace)
            {
                length = (ushort)availableSpace;
                bSuccess = false;
            }
            char* pDst = GetChars() + m_len;
            Helper.Copy(pDst, pSrc, (uint)(length * sizeof(char)));
            *(pDst + length) = '\0';
            m_len = (ushort)(m_len + length);
            return bSuccess;
        }

        /// <summary>
        /// Widens a NUL-terminated byte string one byte per char, so each byte value becomes the
        /// same code point. It stops at the NUL or when the string is full, and advances m_len as
        /// it goes. FormatInternDouble uses it to append the text produced by DtoS.
        /// </summary>
        private unsafe void Append(byte* pAnsi)
        {
            char* pDst = GetChars() + m_len;
            while ((*pAnsi != '\0') && (m_len < m_cap))
            {
                *pDst++ = (char)*pAnsi;
                pAnsi++;
                m_len++;
            }
            *pDst = '\0';
        }


        /// <summary>
        /// Same widening for a fixed number of bytes, without looking for a NUL, clamped to the
        /// free space.
        /// </summary>
        private unsafe void Append(byte* pAnsiSrc, ushort length)
        {
            int availableSpace = m_cap - m_len;
            if (length > availableSpace)
            {
                length = (ushort)availableSpace;
            }
            char* pDst = GetChars() + m_len;
            for (int i = 0; i < length; i++)
            {
                *pDst++ = (char)*pAnsiSrc;
                pAnsiSrc++;
            }
            *pDst = '\0';
            m_len = (ushort)(m_len + length);
        }

        /// <summary>
        /// Appends count copies of c, clamped to the free space. The padding in FormatIntern and
        /// the delimiters in Concat go through here.
        /// </summary>
        private unsafe void Append(char c, ushort count)
        {
            int availableSpace = m_cap - m_len;
            if (count > availableSpace)
            {
                count = (ushort)availableSpace;
            }
            char* pBuf = GetChars() + m_len;
            for (int i = 0; i < count; i++)
            {
                *pBuf++ = c;
            }
            *pBuf = '\0';
            m_len = (ushort)(m_len + count);
        }

        /// <summary>
        /// Ordinal comparison: lengths must match, then the characters are compared byte for byte.
        /// Case is significant and capacities are ignored.
        /// </summary>
        public static bool Equals(ref IecWString left, ref IecWString right)
        {
            bool bIsEqual = false;
            if (left.m_len == right.m_len)
            {
                unsafe
                {
                    if (Helper.Memcmp(left.GetChars(), right.GetChars(), (uint)(left.m_len * sizeof(char))) == 0)
                    {
                        bIsEqual = true;
                    }
                }
            }
            return bIsEqual;
        }

        /// <summary>
        /// Opens a gap at startIndex and fills it with value. It returns false without change when
        /// startIndex is past the end or the total would exceed m_cap. Example: inserting "CD" at 2
        /// into "ABEF" moves the tail "EF" to index 4 and writes "CD" at 2, giving "ABCDEF".
        /// </summary>
        public bool Insert(ushort startIndex, ref IecWString value)
        {
            bool bSuccess = false;
            if (((m_len + value.m_len) <= m_cap) && (startIndex <= m_len))
            {
                unsafe
                {
                    char* pDst = GetChars() + startIndex;
                    char* pSrc = pDst + value.m_len;
                    // The tail shift must come before the copy, or value would overwrite the
                    // tail's first characters. Here Move's destination is the variable named pSrc,
                    // which points at the end of the gap.
                    Helper.Move(pSrc, pDst, (uint)(((m_len - startIndex) * sizeof(char))));
                    Helper.Copy(pDst, value.GetChars(), (uint)(value.m_len * sizeof(char)));
                    m_len = (ushort)(m_len + value.m_len);
                    Terminate();
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Writes the prefix, value and tail into a separate result. Unlike the Append-based
        /// methods, it does nothing and returns false when result's capacity is too small, instead
        /// of truncating.
        /// </summary>
        public bool Insert(ushort startIndex, ref IecWString value, ref IecWString result)
        {
            bool bSuccess = false;
            unsafe
            {
                char* pSrc = GetChars();
                char* pDst = result.GetChars();
                // Same buffer, so the in-place insert handles it.
                if (pSrc == pDst)
                {
                    return Insert(startIndex, ref value);
                }
                else if ((m_len + value.m_len) <= result.m_cap && (startIndex <= m_len))
                {
                    char* pValue = value.GetChars();
                    if (startIndex > 0)
                    {
                        Helper.Copy(pDst, pSrc, (uint)(startIndex * sizeof(char)));
                        pSrc += startIndex;
                        pDst += startIndex;
                    }
                    Helper.Copy(pDst, pValue, (uint)(value.m_len * sizeof(char)));
                    pDst += value.m_len;

                    // pSrc was advanced past the prefix, so the characters from startIndex onward
                    // land after the inserted value.
                    Helper.Copy(pDst, pSrc, (uint)(((m_len - startIndex) * sizeof(char))));
                    result.m_len = (ushort)(m_len + value.m_len);
                    result.Terminate();
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Closes a gap of count characters at startIndex by moving the tail left. For example,
        /// Remove(1, 2) on "ABCDEF" gives "ADEF". A range past the end returns false without
        /// change; count 0 returns true and changes nothing.
        /// </summary>
        public bool Remove(ushort startIndex, ushort count)
        {
            bool bSuccess = false;
            if ((startIndex + count) <= m_len)
            {
                unsafe
                {
                    char* pDst = GetChars() + startIndex;
                    char* pSrc = pDst + count;
                    // Number of characters after the removed range. Here Move's destination is the
                    // lower address, and the tail moves left.
                    uint length = (uint)(m_len - (startIndex + count));
                    Helper.Move(pDst, pSrc, length * sizeof(char));
                    m_len = (ushort)(m_len - count);
                    Terminate();
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Copies the parts before and after the removed range into a separate result.
        /// </summary>
        public bool Remove(ushort startIndex, ushort count, ref IecWString result)
        {
            unsafe
            {
                char* pSrc = GetChars();
                char* pDst = result.GetChars();
                if (pSrc == pDst)
                {
                    return Remove(startIndex, count);
                }
                else
                {
                    bool bSuccess = false;
                    // The sum is taken as int, so two large ushort arguments cannot wrap past the
                    // range check.
                    int countLeft = startIndex + count;
                    if (countLeft <= m_len)
                    {
                        result.m_len = 0;
                        result.Append(pSrc, startIndex);
                        result.Append(pSrc + countLeft, (ushort)(m_len - countLeft));
                        // The appends truncate silently, so a result that is too small ends up
                        // partly filled and false is returned.
                        if (result.m_len == (m_len - count))
                        {
                            bSuccess = true;
                        }
                    }
                    return bSuccess;
                }
            }
        }

        /// <summary>
        /// Replaces each occurrence of oldValue in place, scanning left to right, and returns true
        /// in every case. It stops early, keeping the replacements already made, when no further
        /// match exists or the next replacement would push the length past m_cap.
        /// </summary>
        public bool Replace(ref IecWString oldValue, ref IecWString newValue)
        {
            ushort startIndex = 0;
            ushort count = m_len;
            unsafe
            {
                char* pSrc = GetChars();
                char* pNew = newValue.GetChars();
                // Worked example, "aXbXc" with X replaced by YY (difference +1): a match at 1
                // shifts the tail "bXc" right by one, giving "aYYbXc". The search resumes at 3 and
                // matches at 4, giving "aYYbYYc". The remaining window "c" has no match.
                int lengthDiff = newValue.m_len - oldValue.m_len;

                // An empty oldValue matches nothing, so the string stays as it is.
                while (oldValue.m_len > 0 && count >= oldValue.m_len)
                {
                    int index = IndexOf(ref oldValue, startIndex, count);
                    if (index < 0)
                    {
                        break;
                    }
                    else if ((m_len + lengthDiff) > m_cap)
                    {
                        break;
                    }
                    else
                    {
                        char* currentLocation = pSrc + index;
                        // Equal lengths need no shift; the new text simply overwrites the match.
                        if (lengthDiff == 0)
                        {
                            Helper.Copy(currentLocation, pNew, (uint)(newValue.m_len * sizeof(char)));
                        }
                        else
                        {
                            // The tail after the match is moved so it starts right where newValue
                            // will end. It moves left for shorter replacements and right for
                            // longer ones.
                            int length = m_len - index - oldValue.m_len;
                            Helper.Move(currentLocation + oldValue.m_len + lengthDiff,
                                       currentLocation + oldValue.m_len,
                                       (uint)(length * sizeof(char)));
                            Helper.Copy(currentLocation, pNew, (uint)(newValue.m_len * sizeof(char)));
                            m_len += (ushort)lengthDiff;
                            Terminate();
                        }
                        // The search resumes after the inserted text, so a newValue that contains
                        // oldValue is not scanned again and the loop cannot repeat on its own
                        // output.
                        startIndex = (ushort)(index + newValue.m_len);
                        count = (ushort)(m_len - startIndex);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the replaced text into a separate result. Unlike the in-place form, it does not
        /// stop at capacity: the appends truncate, and the untruncated length tracked in actLen is
        /// compared at the end. For example, "aXbXc" with X replaced by YY into capacity 5 gives
        /// "aYYbY" and false, because actLen is 7.
        /// </summary>
        public bool Replace(ref IecWString oldValue, ref IecWString newValue, ref IecWString result)
        {
            unsafe
            {
                char* pSrc = GetChars();
                char* pDst = result.GetChars();
                if (pSrc == pDst)
                {
                    return Replace(ref oldValue, ref newValue);
                }
                else
                {
                    ushort startIndex = 0;
                    ushort count = m_len;

                    bool bSuccess = true;
                    char* pNew = newValue.GetChars();
                    if ((startIndex + count) <= m_len)
                    {
                        int actLen = 0;
                        result.m_len = 0;
                        if (startIndex > 0)
                        {
                            result.Append(pSrc, startIndex);
                            actLen += startIndex;
                        }
                        // An empty oldValue matches nothing, so result gets a plain copy.
                        while (oldValue.m_len > 0 && count >= oldValue.m_len)
                        {
                            int index = IndexOf(ref oldValue, startIndex, count);
                            if (index < 0)
                            {
                                break;
                            }
                            else
                            {
                                int subLength = (index - startIndex);
                                result.Append(pSrc + startIndex, (ushort)subLength);
                                result.Append(pNew, newValue.m_len);
                                actLen += subLength + newValue.m_len;
                                // Advances past oldValue in the source text. Matches are therefore
                                // always found in the original and never inside replacement text
                                // already written to result.
                                startIndex = (ushort)(index + oldValue.m_len);
                                // count holds the characters still to search. It drops by the
                                // skipped segment plus the matched oldValue.
                                count = (ushort)(count - (subLength + oldValue.m_len));
                            }
                        }
                        // Copies the text after the last match, or the whole string when nothing
                        // matched.
                        if (startIndex < m_len)
                        {
                            int subLength = m_len - startIndex;
                            result.Append(pSrc + startIndex, (ushort)subLength);
                            actLen += subLength;
                        }
                        // A difference here means at least one append was truncated by result's
                        // capacity.
                        if (actLen != result.m_len)
                        {
                            bSuccess = false;
                        }
                    }
                    else
                    {
                        bSuccess = false;
                    }
                    return bSuccess;
                }
            }
        }

        /// <summary>
        /// Remove runs first so that Insert's capacity check sees the shortened length, and
        /// &amp;&amp; skips Insert when Remove fails. If Insert then fails, the range stays removed
        /// and false is returned. For example, with capacity 6, replacing 2 chars at 1 in "ABCDEF"
        /// with "XYZ": Remove leaves "ADEF", and 4 + 3 &gt; 6 makes Insert fail.
        /// </summary>
        public bool Replace(ref IecWString newValue, ushort startIndex, ushort count)
        {
            unsafe
            {
                bool bSuccess = false;
                if (Remove(startIndex, count) && Insert(startIndex, ref newValue))
                {
                    bSuccess = true;
                }
                return bSuccess;
            }
        }

        /// <summary>
        /// Builds the prefix, newValue and suffix into a separate result.
        /// </summary>
        public bool Replace(ref IecWString newValue, ushort startIndex, ushort count, ref IecWString result)
        {
            unsafe
            {
                char* pSrc = GetChars();
                char* pDst = result.GetChars();
                if (pSrc == pDst)
                {
                    return Replace(ref newValue, startIndex, count);
                }
                else
                {
                    bool bSuccess = false;
                    if (((startIndex + count) <= m_len))
                    {
                        int countLeft = startIndex + count;
                        char* pNewValue = newValue.GetChars();
                        result.m_len = 0;
                        if (startIndex > 0)
                        {
                            result.Append(pSrc, startIndex);
                        }
                        result.Append(pNewValue, newValue.m_len);
                        result.Append(pSrc + countLeft, (ushort)(m_len - countLeft));
                        // Succeeds only if result holds all m_len - count + newValue.m_len
                        // characters, i.e. nothing was truncated.
                        if (result.m_len == (m_len - count + newValue.m_len))
                        {
                            bSuccess = true;
                        }
                    }
                    return bSuccess;
                }
            }
        }

        public int IndexOf(ref IecWString input)
        {
            return this.IndexOf(ref input, 0, (ushort)m_len);
        }

        /// <summary>
        /// Returns the position of the first match inside [startIndex, startIndex + count), counted
        /// from the start of the string rather than the window. It returns -1 when nothing matches.
        /// </summary>
        public int IndexOf(ref IecWString input, ushort startIndex, ushort count)
        {
            unsafe
            {
                // It also returns -1 when the window runs past m_len or input is longer than the
                // window.
                if ((startIndex + count <= m_len) && (input.m_len <= count))
                {
                    char* pStart = GetChars() + startIndex;
                    char* pInput = input.GetChars();

                    // Last position at which input still fits in the window. For example, with a
                    // window of 6 and an input of 2, positions 0 to 4 are tried, and "CA" in
                    // "ABCABC" is found at 2.
                    char* pEnd = pStart + count - input.m_len;
                    uint inputByteCount = (uint)(input.m_len * sizeof(char));
                    while (pStart <= pEnd)
                    {
                        if (Helper.Memcmp(pStart, pInput, inputByteCount) == 0)
                        {
                            return (int)(pStart - GetChars());
                        }
                        pStart++;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Keeps length characters starting at startIndex, in place; length is a count, not an end
        /// index. An out-of-range request returns false without change.
        /// </summary>
        public bool Substring(ushort startIndex, ushort length)
        {
            unsafe
            {
                bool bSuccess = false;
                if ((startIndex + length) <= m_len)
                {
                    char* pSrc = GetChars();
                    if (startIndex > 0)
                    {
                        char* pValue = pSrc + startIndex;
                        // The kept characters move to the front; the source lies after the
                        // destination, so the move runs left.
                        Helper.Move(pSrc, pValue, (uint)(length * sizeof(char)));
                    }
                    *(pSrc + length) = '\0';
                    m_len = length;
                    bSuccess = true;
                }
                return bSuccess;
            }
        }
        /// <summary>
        /// Copies a slice into a separate result.
        /// </summary>
        public bool Substring(ushort startIndex, ushort length, ref IecWString result)
        {
            unsafe
            {
                char* pSrc = GetChars();
                char* pDst = result.GetChars();
                if (pSrc == pDst)
                {
                    return Substring(startIndex, length);
                }
                else
                {
                    bool bSuccess = false;
                    // Unlike the Append-based methods, a slice longer than result's capacity is
                    // refused, returning false with result unchanged, instead of being truncated.
                    if ((startIndex + length <= m_len) && (length <= result.m_cap))
                    {
                        pSrc += startIndex;
                        Helper.Copy(pDst, pSrc, (uint)(length * sizeof(char)));
                        *(pDst + length) = '\0';
                        result.m_len = length;
                        bSuccess = true;
                    }
                    return bSuccess;
                }
            }

        }
        /// <summary>
        /// endIndex acts as a count: result gets the first endIndex characters.
        /// </summary>
        public bool Left(ushort endIndex, ref IecWString result)
        {
            return this.Substring(0, endIndex, ref result);
        }
        /// <summary>
        /// Copies from startIndex to the end. A startIndex beyond m_len makes the ushort length
        /// wrap; for example, length 3 and start 5 give 65534, and Substring's range check then
        /// returns false.
        /// </summary>
        public bool Right(ushort startIndex, ref IecWString result)
        {
            return this.Substring(startIndex, (ushort)(m_len - startIndex), ref result);
        }

        /// <summary>
        /// Writes the terminator at m_len after operations that change m_len without writing one
        /// themselves.
        /// </summary>
        private void Terminate()
        {
            unsafe
            {
                char* pSrc = GetChars() + m_len;
                *pSrc = '\0';
            }
        }

        /// <summary>
        /// Copies the managed format into an IecWString80 local and parses its s field with the ref
        /// overload, using type code 0 and clearing this first.
        /// </summary>
        public bool Format(string format, int value)
        {
            IecWString80 _format = new IecWString80(format);
            return Format(ref _format.s, value);
        }

        /// <summary>
        /// Clears this unless append is set, then expands the format. Each pass handles one literal
        /// run plus one placeholder; for example, "Val={0:D4}!" with 42 gives "Val=0042!". A
        /// malformed placeholder returns false, and the text produced so far is kept.
        /// </summary>
        public bool Format(ref IecWString format, int value, int iecTypeCode = 0, bool append = false)
        {
            unsafe
            {
                if (!append)
                    this.Empty();

                if (format.m_len == 0)
                {
                    // An empty format prints the plain signed decimal. In an unchecked context,
                    // -int.MinValue wraps to int.MinValue, whose uint cast, 2147483648, is the
                    // correct magnitude.
                    if (value < 0)
                        FormatIntern('D', (uint)(-value), 0, true, iecTypeCode);
                    else
                        FormatIntern('D', (uint)value, 0, false, iecTypeCode);
                    return true;
                }

                int preLength = 0;
                char* pToken;
                char* pNext;
                for (pToken = format.GetChars(); *pToken != 0; pToken = pNext)
                {
                    int specifier = 0;
                    int numbers;
                    // Reset for each placeholder, because ParseFormat may clear the type code to
                    // drop a prefix or unit for that placeholder only.
                    int tempIecTypeCode = iecTypeCode;
                    pNext = ParseFormat(pToken, ref tempIecTypeCode, ref preLength, ref specifier, out numbers);
                    // null means a malformed placeholder.
                    if (pNext == null)
                        return false;
                    if (preLength > 0)
                    {
                        Append(pToken, (ushort)preLength);
                    }
                    // specifier 0 marks a trailing literal with no placeholder after it.
                    if (specifier != 0)
                    {
                        // Only decimal output is signed. Hex and char forms use the raw two's-complement
                        // bits.
                        if (value < 0 && specifier == 'D')
                            FormatIntern(specifier, (uint)(-value), numbers, true, tempIecTypeCode);
                        else
                            FormatIntern(specifier, (uint)value, numbers, false, tempIecTypeCode);
                    }
                }
                return true;
            }
        }

        public bool Format(string format, uint value)
        {
            IecWString80 _format = new IecWString80(format);
            return Format(ref _format.s, value);
        }

        /// <summary>
        /// Unsigned, so there is no sign handling. An empty format uses uppercase hex when the type
        /// code is 7, which the comments below label ENC_BYTE.
        /// </summary>
        public bool Format(ref IecWString format, uint value, int iecTypeCode = 0, bool append = false)
        {
            unsafe
            {
                if (!append)
                    this.Empty();
                if (format.m_len == 0)
                {
                    int specifier = 'D';
                    if (iecTypeCode == 7)
                        specifier = 'X';
                    FormatIntern(specifier, value, 0, false, iecTypeCode);
                    return true;
                }

                int preLength = 0;
                char* pToken;
                char* pNext;
                for (pToken = format.GetChars(); *pToken != 0; pToken = pNext)
                {
                    int specifier = 0;
                    int numbers;
                    int tempIecTypeCode = iecTypeCode;
                    pNext = ParseFormat(pToken, ref tempIecTypeCode, ref preLength, ref specifier, out numbers);
                    if (pNext == null) return false;
                    if (preLength > 0)
                    {
                        Append(pToken, (ushort)preLength);
                    }
                    if (specifier != 0)
                    {
                        FormatIntern(specifier, value, numbers, false, tempIecTypeCode);
                    }
                }

                return true;
            }
        }

        public bool Format(string format, long value)
        {
            IecWString80 _format = new IecWString80(format);
            return Format(ref _format.s, value);
        }

        /// <summary>
        /// For 64-bit signed values. The empty-format path goes through ToString, which chooses the
        /// 32-bit or the 64-bit formatter by magnitude.
        /// </summary>
        public bool Format(ref IecWString format, long value, int iecTypeCode = 0, bool append = false)
        {
            unsafe
            {
                if (!append)
                    this.Empty();

                if (format.m_len == 0)
                {
                    ToString('D', value, 0, iecTypeCode);
                    return true;
                }

                int preLength = 0;
                char* pToken;
                char* pNext;
                for (pToken = format.GetChars(); *pToken != 0; pToken = pNext)
                {
                    int specifier = 0;
                    int numbers;
                    int tempIecTypeCode = iecTypeCode;

                    pNext = ParseFormat(pToken, ref tempIecTypeCode, ref preLength, ref specifier, out numbers);
                    if (pNext == null) return false;
                    if (preLength > 0)
                    {
                        Append(pToken, (ushort)preLength);
                    }
                    if (specifier != 0)
                    {
                        // -long.MinValue wraps the same way, and its ulong cast,
                        // 9223372036854775808, is the correct magnitude.
                        if (value < 0 && specifier == 'D')
                            FormatIntern64(specifier, (ulong)(-value), numbers, true, tempIecTypeCode);
                        else
                            FormatIntern64(specifier, (ulong)value, numbers, false, tempIecTypeCode);
                    }
                }

                return true;
            }
        }

        public bool Format(string format, ulong value)
        {
            IecWString80 _format = new IecWString80(format);
            return Format(ref _format.s, value);
        }



        /// <summary>
        /// Unsigned 64-bit form; it follows the same rules as the uint overload.
        /// </summary>
        public bool Format(ref IecWString format, ulong value, int iecTypeCode = 0, bool append = false)
        {
            unsafe
            {
                if (!append)
                    this.Empty();
                if (format.m_len == 0)
                {
                    int specifier = 'D';
                    if (iecTypeCode == 7)
                        specifier = 'X';
                    FormatIntern64(specifier, value, 0, false, iecTypeCode);
                    return true;
                }

                int preLength = 0;
                char* pToken;
                char* pNext;
                for (pToken = format.GetChars(); *pToken != 0; pToken = pNext)
                {
                    int specifier = 0;
                    int numbers;
                    int tempIecTypeCode = iecTypeCode;
                    pNext = ParseFormat(pToken, ref tempIecTypeCode, ref preLength, ref specifier, out numbers);
                    if (pNext == null) return false;
                    if (preLength > 0)
                    {
                        Append(pToken, (ushort)preLength);
                    }
                    if (specifier != 0)
                    {
                        FormatIntern64(specifier, value, numbers, false, tempIecTypeCode);
                    }
                }

                return true;
            }
        }

        public bool Format(string format, float value)
        {
            IecWString80 _format = new IecWString80(format);
            return Format(ref _format.s, value);
        }

        public bool Format(string format, double value)
        {
            IecWString80 _format = new IecWString80(format);
            return Format(ref _format.s, value);
        }


        /// <summary>
        /// An empty format uses 'E' with precision -1, which leaves the precision out of the format
        /// string that FormatInternDouble builds. Placeholder digits become the precision; for
        /// example, "{0:F2}" builds "%.2lf".
        /// </summary>
        public bool Format(ref IecWString format, float value, int iecTypeCode = 0, bool append = false)
        {
            unsafe
            {
                if (!append)
                    this.Empty();
                if (format.m_len == 0)
                {
                    FormatInternDouble('E', (double)value, 0, -1);
                    return true;
                }

                int preLength = 0;
                char* pToken;
                char* pNext;
                for (pToken = format.GetChars(); *pToken != 0; pToken = pNext)
                {
                    int specifier = 0;
                    int numbers;
                    int tempIecTypeCode = iecTypeCode;
                    pNext = ParseFormat(pToken, ref tempIecTypeCode, ref preLength, ref specifier, out numbers);
                    if (pNext == null) return false;
                    if (preLength > 0)
                    {
                        Append(pToken, (ushort)preLength);
                    }
                    if (specifier != 0)
                    {
                        // A decimal placeholder is shown in exponent form for floating values.
                        if (specifier == 'D')
                            specifier = 'E';
                        // Hex placeholders print the raw IEEE 754 bits, e.g. 1.0f gives 3F800000.
                        if (specifier == 'X' || specifier == 'x')
                        {
                            // No type code is passed, so the hex bit pattern never gets a 16#
                            // prefix.
                            FormatIntern(specifier, *(uint*)&value, numbers, false);
                        }
                        else
                        {
                            FormatInternDouble(specifier, (double)value, 0, numbers);
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Double form of the float overload above.
        /// </summary>
        public bool Format(ref IecWString format, double value, int iecTypeCode = 0, bool append = false)
        {
            unsafe
            {
                if (!append)
                    this.Empty();
                if (format.m_len == 0)
                {
                    FormatInternDouble('E', value, 0, -1);
                    return true;
                }

                int preLength = 0;
                char* pToken;
                char* pNext;
                for (pToken = format.GetChars(); *pToken != 0; pToken = pNext)
                {
                    int specifier = 0;
                    int numbers;
                    int tempIecTypeCode = iecTypeCode;

                    pNext = ParseFormat(pToken, ref tempIecTypeCode, ref preLength, ref specifier, out numbers);
                    if (pNext == null) return false;
                    if (preLength > 0)
                    {
                        Append(pToken, (ushort)preLength);
                    }
                    if (specifier != 0)
                    {
                        if (specifier == 'D')
                            specifier = 'E';
                        if (specifier == 'X' || specifier == 'x')
                        {
                            // Reinterprets the 64 bits; 1.0 prints as 3FF0000000000000.
                            FormatIntern64(specifier, (ulong)(*(long*)&value), numbers, false);
                        }
                        else
                        {
                            FormatInternDouble(specifier, value, 0, numbers);
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Appends to the existing content without clearing it. For example, Concat(7, 42, '-') on
        /// an empty string gives "7-42".
        /// </summary>
        public void Concat(uint value1, uint value2, char delimiter)
        {
            unsafe
            {
                CharBuffer80 valueBuffer = default(CharBuffer80);
                // Digits are built backward from offset 50 in a stack buffer; a uint needs at most
                // 10.
                char* pBuffer = ((char*)&valueBuffer) + 50;
                char* pToken = ToDecimal(pBuffer, value1);
                Append(pToken, (ushort)(pBuffer - pToken));
                Append(delimiter, 1);
                pToken = ToDecimal(pBuffer, value2);
                Append(pToken, (ushort)(pBuffer - pToken));
            }
        }

        /// <summary>
        /// Reuses the two-value form, then adds a delimiter and the third value.
        /// </summary>
        public void Concat(uint value1, uint value2, uint value3, char delimiter)
        {
            unsafe
            {
                Concat(value1, value2, delimiter);
                Append(delimiter, 1);
                CharBuffer80 valueBuffer = default(CharBuffer80);
                char* pBuffer = ((char*)&valueBuffer) + 50;
                char* pToken = ToDecimal(pBuffer, value3);
                Append(pToken, (ushort)(pBuffer - pToken));
            }
        }

        /// <summary>
        /// For example, (1, 2, 3, 4, '-') gives "1-2-3-4"; the delimiter between the pairs is
        /// appended here.
        /// </summary>
        public void Concat(uint value1, uint value2, uint value3, uint value4, char delimiter)
        {
            unsafe
            {
                Concat(value1, value2, delimiter);
                Append(delimiter, 1);
                Concat(value3, value4, delimiter);
            }
        }

        /// <summary>
        /// The ToString overloads append to the current content and never clear it as Format does.
        /// A negative decimal gets '-' and then its magnitude; other specifiers show the
        /// two's-complement bits, e.g. -1 with 'X' gives FFFFFFFF.
        /// </summary>
        public void ToString(char specifier, int value, int numbers = 0)
        {
            if (value < 0 && specifier == 'D')
                FormatIntern('D', (uint)(-value), numbers, true);
            else
                FormatIntern(specifier, (uint)value, numbers, false);
        }

        public void ToString(char specifier, uint value, int numbers = 0)
        {

            FormatIntern(specifier, value, numbers, false);
        }

        /// <summary>
        /// Uses the 32-bit formatter when the magnitude fits in 0x7fffffff, otherwise the 64-bit
        /// one.
        /// </summary>
        public void ToString(char specifier, long value, int numbers = 0, int iecTypeCode = 0)
        {
            if (value < 0)
            {
                if (specifier == 'D')
                {
                    ulong val64 = (ulong)(-value);
                    // -2147483648 has a magnitude of 0x80000000, which exceeds the bound and so
                    // takes the 64-bit path.
                    if (val64 > 0x7fffffff)
                    {
                        FormatIntern64(specifier, val64, numbers, true, iecTypeCode);
                    }
                    else
                    {
                        FormatIntern(specifier, (uint)val64, numbers, true, iecTypeCode);
                    }
                }
                else
                {
                    // A negative value with a non-decimal specifier uses all 64 bits, so -1 with
                    // 'X' gives FFFFFFFFFFFFFFFF.
                    FormatIntern64(specifier, (ulong)value, numbers, false, iecTypeCode);
                }
            }
            else
            {
                if (value > 0x7fffffff)
                {
                    FormatIntern64(specifier, (ulong)value, numbers, false, iecTypeCode);
                }
                else
                {
                    FormatIntern(specifier, (uint)value, numbers, false, iecTypeCode);
                }
            }
        }

        public void ToString(char specifier, ulong value, int numbers = 0)
        {
            if (value > 0x7fffffff)
            {
                FormatIntern64(specifier, value, numbers, false);
            }
            else
            {
                FormatIntern(specifier, (uint)value, numbers, false);
            }
        }

        /// <summary>
        /// Precision defaults to 0, which still adds the '.' part to the format; only a negative
        /// precision leaves it out.
        /// </summary>
        public void ToString(char specifier, double value, int width = 0, int precision = 0)
        {
            FormatInternDouble(specifier, value, width, precision);

        }

        public void ToString(char specifier, float value, int width = 0, int precision = 0)
        {
            FormatInternDouble(specifier, (double)value, width, precision);
        }

        /// <summary>
        /// Appends one integer in this order: an optional prefix chosen by type code, '-' when
        /// isNeg, padding, the digits, and an optional unit. Padding fills up to numbers digits and
        /// does not count the prefix or sign, so -42 with 4 gives "-0042".
        /// </summary>
        private void FormatIntern(int specifier, uint value, int numbers, bool isNeg, int iecTypeCode = 0)
        {
            unsafe
            {
                switch (iecTypeCode)
                {
                    // Codes 2 and 3 keep only the low 8 or 16 bits; for example, (uint)-1 with 'X'
                    // under code 2 gives "FF". For decimal output the mask applies to the
                    // magnitude.
                    case 2: //IecStringEncoding.ENC_SINT:
                        value &= 0xff;
                        break;
                    case 3: //IecStringEncoding.ENC_INT:
                        value &= 0xffff;
                        break;
                    case 7: //IecStringEncoding.ENC_BYTE:
                        // ParseFormat clears code 7 for an explicit X placeholder, so {0:X} on a
                        // byte prints without 16#, while {0} and {0:I} keep the prefix.
                        if (specifier == 'X' || specifier == 'x')
                            this.Append("16#");
                        break;
                    // Time codes wrap the number as T#… ms or LT#… ns; ParseFormat clears them for
                    // explicit D and X placeholders.
                    case 10: //IecStringEncoding.ENC_TIME:
                        this.Append("T#");
                        break;
                    case 11: //IecStringEncoding.ENC_LTIME:
                        this.Append("LT#");
                        break;
                    case 0: //IecStringEncoding.ENC_NONE:
                    case 8://IecStringEncoding.ENC_REAL:
                    case 9://IecStringEncoding.ENC_LREAL:
                        break;
                }
                char fill = '0';
                CharBuffer80 valueBuffer = default(CharBuffer80);
                // Digits are written leftward from offset 50, which leaves room for the 20 digits
                // of the largest ulong; pToken ends at the first digit.
                char* pBuffer = ((char*)&valueBuffer) + 50;
                char* pToken = pBuffer; // (numeriert auf den Anfang der Zahl)
                if (specifier == 'D')
                {
                    if (isNeg)
                    {
                        this.Append('-', 1);
                    }
                    pToken = ToDecimal(pBuffer, value);
                }
                else if (specifier == 'X')
                {
                    pToken = ToHex2(pBuffer, value);
                }
                else if (specifier == 'x')
                {
                    pToken = ToHex(pBuffer, value);
                }
                else if (specifier == 'C')
                {
                    // 'C' writes the value's low 16 bits as one char and pads with spaces instead
                    // of zeros.
                    pToken--;
                    *pToken = (char)value;
                    fill = ' ';
                }

                int length = (int)(pBuffer - pToken);
                // A numbers value of -1 (no width) or one smaller than the digit count gives no
                // padding.
                numbers -= length;
                if (numbers > 0)
                {
                    Append(fill, (ushort)numbers);
                }
                Append(pToken, (ushort)length);
                // The unit goes after the digits, so "T#" plus 500 becomes "T#500 ms".
                switch (iecTypeCode)
                {
                    case 10: //IecStringEncoding.ENC_TIME:
                        this.Append(" ms");
                        break;
                    case 11: //IecStringEncoding.ENC_LTIME:
                        this.Append(" ns");
                        break;
                }
            }
        }

        /// <summary>
        /// 64-bit counterpart of FormatIntern without the SINT and INT masks; prefixes, padding and
        /// units follow the same rules.
        /// </summary>
        private void FormatIntern64(int specifier, ulong value, int numbers, bool isNeg, int iecTypeCode = 0)
        {
            unsafe
            {
                switch (iecTypeCode)
                {
                    case 7:  // IecStringEncoding.ENC_BYTE:
                        if (specifier == 'X' || specifier == 'x')
                            this.Append("16#");
                        break;
                    case 10: //IecStringEncoding.ENC_TIME:
                        this.Append("T#");
                        break;
                    case 11: //IecStringEncoding.ENC_LTIME:
                        this.Append("LT#");
                        break;
                    case 0: //IecStringEncoding.ENC_NONE:
                    case 8://IecStringEncoding.ENC_REAL:
                    case 9://IecStringEncoding.ENC_LREAL:
                        break;
                }

                char fill = '0';
                CharBuffer80 valueBuffer = default(CharBuffer80);
                char* pBuffer = ((char*)&valueBuffer) + 50;
                char* pToken = pBuffer; // (numeriert auf den Anfang der Zahl)
                // Any specifier below 'X' other than 'C', such as 'D', prints decimal.
                if (specifier < 'X')
                {
                    if (specifier == 'C')
                    {
                        pToken--;
                        *pToken = (char)value;
                        fill = ' ';
                    }
                    else
                    {
                        if (isNeg)
                        {
                            this.Append('-', 1);
                        }
                        pToken = ToDecimal64(pBuffer, value);
                    }
                }
                else if (specifier == 'X')
                {
                    // Values that fit in 32 bits reuse the 32-bit hex helpers.
                    if (value <= 0xFFFFFFFF)
                    {
                        pToken = ToHex2(pBuffer, (uint)value);
                    }
                    else
                    {
                        // The letter passed in chooses uppercase or lowercase hex digits.
                        pToken = ToHex64(pBuffer, value, 'A');
                    }
                }
                else if (specifier == 'x')
                {
                    if (value <= 0xFFFFFFFF)
                    {
                        pToken = ToHex(pBuffer, (uint)value);
                    }
                    else
                    {
                        pToken = ToHex64(pBuffer, value, 'a');
                    }
                }

                int length = (int)(pBuffer - pToken);
                numbers -= length;
                if (numbers > 0)
                {
                    Append(fill, (ushort)numbers);
                }
                this.Append(pToken, (ushort)length);
                switch (iecTypeCode)
                {
                    case 10: //IecStringEncoding.ENC_TIME:
                        this.Append(" ms");
                        break;
                    case 11: //IecStringEncoding.ENC_LTIME:
                        this.Append(" ns");
                        break;
                }
            }
        }

        /// <summary>
        /// NaN is written directly as "NaN". Otherwise a printf-style format is built in a byte
        /// buffer, for example "%.3lf" for width 0, precision 3 and 'f', or "%lE" for precision -1
        /// and 'E'. Helper.DtoS is given that format, and its text is widened and appended.
        /// </summary>
        private void FormatInternDouble(int specifier, double value, int width, int precision)
        {
            if (double.IsNaN(value))
            {
                this.Append('N');
                this.Append('a');
                this.Append('N');
                return;
            }
            unsafe
            {
                // One buffer holds both the format and, right after its terminator, the text
                // written by DtoS.
                ByteBuffer500 copyBuffer = default(ByteBuffer500);
                byte* fmt = (byte*)(&copyBuffer);
                byte* fCur = fmt;
                *fCur++ = (byte)'%';
                // A width is added only when positive.
                if (width > 0)
                {
                    fCur = IecStringEx.Int1_99ToString(fCur, width);
                }
                // A precision is added only when it is zero or positive.
                if (precision >= 0)
                {
                    *fCur++ = (byte)'.';
                    fCur = IecStringEx.Int1_99ToString(fCur, precision);
                }
                *fCur++ = (byte)'l';
                *fCur++ = (byte)specifier;
                *fCur++ = (byte)'\0';
                *fCur = (byte)'\0';
                // fCur was left one past the format's terminator, and that byte was zeroed, so the
                // output area starts empty; it is then appended by the byte overload of Append.
                Helper.DtoS(fCur, fmt, value);
                this.Append(fCur);
            }
        }

        /// <summary>
        /// Writes decimal digits backward so they end just before p, and returns the first digit;
        /// the text's length is p minus the return value. The do-while gives "0" for zero. For
        /// example, 305 is written as '5', '0', '3' going left and reads "305".
        /// </summary>
        private static unsafe char* ToDecimal(char* p, uint value)
        {
            do
            {
                p--;
                *p = (char)(value % 10 + '0');
                value /= 10;
            } while (value > 0);

            return p;
        }

        /// <summary>
        /// Lowercase hex, written backward the same way; 0x2F gives "2f", and zero gives "0".
        /// </summary>
        private static unsafe char* ToHex(char* p, uint value)
        {
            do
            {
                p--;
                int digit = (int)value & 0xF;
                if (digit > 9)
                {
                    *p = (char)(('a' - 10) + digit);
                }
                else
                {
                    *p = (char)('0' + digit);
                }
                value = value >> 4;
            } while (value > 0);
            return p;
        }

        /// <summary>
        /// Uppercase hex; 0x2F gives "2F".
        /// </summary>
        private static unsafe char* ToHex2(char* p, uint value)
        {
            do
            {
                p--;
                int digit = (int)value & 0xF;
                if (digit > 9)
                {
                    *p = (char)(('A' - 10) + digit);
                }
                else
                {
                    *p = (char)('0' + digit);
                }
                value = value >> 4;
            } while (value > 0);
            return p;
        }

        /// <summary>
        /// a is 'A' or 'a' and sets the case of the digits 10 to 15.
        /// </summary>
        private static unsafe char* ToHex64(char* p, ulong value, char a)
        {
            do
            {
                p--;
                int digit = (int)(value & 0xF);
                if (digit > 9)
                {
                    *p = (char)((a - 10) + digit);
                }
                else
                {
                    *p = (char)('0' + digit);
                }
                value = value >> 4;
            } while (value > 0);
            return p;
        }

        /// <summary>
        /// 64-bit decimal; the largest ulong needs 20 digits.
        /// </summary>
        private static unsafe char* ToDecimal64(char* p, ulong value)
        {
            do
            {
                p--;
                *p = (char)(value % 10 + '0');
                value /= 10;
            } while (value > 0);

            return p;
        }

        /// <summary>
        /// Parses one token: a literal run up to '{' or the end (its length goes to preLength),
        /// then one placeholder of the form {0} or {0:&lt;letter&gt;&lt;digits&gt;}. It returns a
        /// pointer just past the token. numbers stays -1 when no width or precision applies.
        /// </summary>
        private static unsafe char* ParseFormat(char* pFormat, ref int iecTypeCode, ref int preLength, ref int specifier, out int numbers)
        {
            specifier = 0;
            numbers = -1;
            preLength = 0;
            int precision = 0;
            // Every '{' starts a placeholder; there is no escape for a literal brace.
            for (; *pFormat != 0 && *pFormat != '{'; pFormat++)
            {
                preLength++;
            }
            // Only argument index 0 is accepted; "{1}" or any other text after '{' returns null.
            if (*pFormat == '{' && *(pFormat + 1) == '0')
            {
                pFormat += 2;
                // A bare {0} is decimal, or uppercase hex for type code 7.
                if (*pFormat == '}')
                {
                    specifier = 'D';
                    if (iecTypeCode == 7)
                        specifier = 'X';
                    pFormat++;
                    return pFormat;
                }
                else if (*pFormat == ':')
                {
                    pFormat++;
                    int spec = *pFormat++;
                    int upperSpec = spec;
                    // Lowercase letters are folded for the comparison, but spec keeps the
                    // original case, so 'x' and 'X' still choose the digit case. 'a' itself is not
                    // folded.
                    if (upperSpec > 'a')
                    {
                        upperSpec = upperSpec - ('a' - 'A');
                    }
                    if (upperSpec == 'D')
                    {   // format F001  001 Integer
                        specifier = 'D';
                        if (iecTypeCode > 0)
                        {
                            switch (iecTypeCode)
                            {
                                case 10: //IecStringEncoding.ENC_TIME:
                                case 11: //IecStringEncoding.ENC_LTIME:
                                    // Clearing the code drops T#, LT# and the units, so {0:D} on a
                                    // time value prints the bare number.
                                    iecTypeCode = 0;//IecStringEncoding.ENC_NONE;
                                    break;
                            }
                        }
                    }
                    else if (upperSpec == 'X') // format F002  004 Hex
                    {
                        // spec keeps its original case, and that case chooses uppercase or
                        // lowercase hex digits later.
                        specifier = spec;
                        if (iecTypeCode > 0)
                        {
                            switch (iecTypeCode)
                            {
                                case 7: //IecStringEncoding.ENC_BYTE:
                                case 10: //IecStringEncoding.ENC_TIME:
                                case 11: //IecStringEncoding.ENC_LTIME:
                                    iecTypeCode = 0;//IecStringEncoding.ENC_NONE;
                                    break;
                            }
                        }
                    }
                    else if (upperSpec == 'E') // format F00.5e003  1.00000e+003
                    {
                        // Precision 6 becomes numbers when no digits follow, so "{0:E}" prints six
                        // decimals.
                        specifier = spec;
                        precision = 6;
                    }
                    else if (upperSpec == 'F') // format F001  001
                    {
                        // 'F' and 'f' both map to lowercase 'f'.
                        specifier = 'f';
                        precision = 6;
                    }
                    else if (upperSpec == 'I')
                    {
                        // 'I' adapts to the type code: code 7 gives hex in spec's case, code 8
                        // gives exponent form with precision 6, and other codes give decimal.
                        specifier = 'D';
                        if (iecTypeCode > 0)
                        {
                            switch (iecTypeCode)
                            {
                                case 7: //IecStringEncoding.ENC_BYTE:
                                    specifier = 'X';
                                    if (spec == 'i')
                                        specifier = 'x';
                                    break;
                                case 8: //IecStringEncoding.ENC_REAL:
                                    specifier = 'E';
                                    precision = 6;
                                    if (spec == 'i')
                                        specifier = 'e';
                                    break;
                            }
                        }
                    }
                    else if (upperSpec == 'C' && iecTypeCode == 7) // byte
                    {
                        // 'C' is accepted only together with type code 7.
                        specifier = 'C';
                    }
                    else
                    {
                        // Any other letter makes the whole format invalid.
                        return null;
                    }
                }
                else
                {
                    return null;
                }
                // Digits after the letter give the padding width for integers or the precision for
                // floating values; for example, "{0:X8}" gives 8.
                if (*pFormat >= '0' && *pFormat <= '9')
                {
                    numbers = (*pFormat++ - '0');
                    while (*pFormat >= '0' && *pFormat <= '9')
                    {
                        int digit = *pFormat++ - '0';
                        numbers = numbers * 10 + digit;
                    }
                }
                else
                {
                    // Without digits, E and F fall back to their default precision of 6.
                    if (precision > 0)
                    {
                        numbers = precision;
                    }
                }
                // A missing closing brace returns null.
                if (*pFormat == '}')
                {
                    pFormat++;
                    return pFormat;
                }
            }
            else if (*pFormat == 0)
            {
                // End of text with no placeholder: the caller appends the trailing literal, sees
                // specifier 0, and its loop then stops at the NUL.
                return pFormat;
            }

            // Reached when a placeholder lacks its closing brace.
            return null;
        }
    }
}
