using System;
using System.Text;

namespace System.Iec61131Lib
{
	/// <summary>
	/// An IEC string is an array of bytes with an maximum length. After currentLength
	/// bytes, a zero byte will be inserted into the string. Otherwise a missing zero byte
	/// at the end of the string may cause a runtime error, because currentLength makes the
	/// array offset beyond maximumLength
	/// </summary>
	public unsafe partial struct IecStringEx
	{
		/// <summary>
		/// The character bytes are stored directly after this header, so every instance must sit at
		/// the start of a buffer with at least maximumLength + 1 bytes following it.
		/// </summary>
		public Int16		maximumLength ;
		public Int16		currentLength ;

		public bool IsEmpty { get { return (currentLength == 0);} }
		public void Empty()
		{
			fixed (IecStringEx* pS = &this)
			{
				byte*   pStr;

				// The string data starts right after the struct, so pS+1 points past the two Int16
				// length fields to the first character byte.
				pStr = (byte*)(pS+1);
				*pStr = 0;
				currentLength = 0;
			}
		}

		public override string ToString()
		{
			byte*	pStr;

			pStr = this.GetIecString();
			return new string((SByte*)pStr);
		}
		//
		// static copy methods
		//
		public static void Copy(ref IecStringEx src, ref IecStringEx dst)
		{
			//default: throw an exception if destination string is to short
			Copy(ref src, ref dst, true);
		}

		public static void Copy(ref IecStringEx src, ref IecStringEx dst, bool throwStringException)
		{
			byte*	pSrc, pDst;

			pSrc = src.GetIecString();
			pDst = dst.GetIecString();

			// When exceptions are off, an overlong source is truncated to dst.maximumLength
			// instead of aborting the runtime.
			if (!throwStringException || src.currentLength <= dst.maximumLength)
			{
				Int16	length;

				length = src.currentLength;
				if (length > dst.maximumLength)
				{
					//check only for methods which will not throw an exception
					length = dst.maximumLength;
				}

				// perform the string move
				Eclr.Helper.Copy(pDst, pSrc, (uint) length);
				// Writing the terminator at index length needs maximumLength + 1 bytes of storage
				// after the header.
				pDst[length] = 0;
				dst.currentLength = length;

			}
			else SetErrorOutputStringTooShort();
		}

		// set an IEC string to the result of a literal
		public static void Copy(string src, ref IecStringEx dst)
		{
			//default: set the destination string to empty if destination string is to short
			Copy(src, ref dst, false);
		}

		public static void Copy(string src, ref IecStringEx dst, bool throwStringException)
		{
			byte*	pDst;

			pDst = dst.GetIecString();
			if (src != null)
			{
				if (!throwStringException || src.Length <= dst.maximumLength)
				{
					Int16   length;

					// Literal is converted into an IEC string. The destination string
					length = (Int16)src.Length;
					if (length > dst.maximumLength)
					{
						//check only for methods which will not throw an exception
						length = dst.maximumLength;
					}

					for (int i=0; i<length; i++)
					{
						// Each UTF-16 char is narrowed to its low byte, so characters above 255
						// lose their high bits.
						pDst[i] = (byte)src[i];
					}
					pDst[length] = 0;
					dst.currentLength = length;
				}
				else SetErrorOutputStringTooShort();
			}
			else
			{
				// Empty string
				*pDst = 0;
				dst.currentLength = 0;
			}
		}

		// converts an IEC string to a .NET string
		public static void Copy(ref IecStringEx src, ref string dst)
		{
			try
			{
				// Only currentLength bytes are decoded, so bytes past the logical end never leak
				// into the managed string.
				dst = new string((SByte*)src.GetIecString(), 0, src.currentLength, System.Text.Encoding.ASCII);
			}
			catch (ArgumentException e)
			{
				// Decoding failures are rethrown as InvalidOperationException with the original
				// exception as the inner cause.
				throw new InvalidOperationException("", e);
			}
		}

		// converts one string into an IEC string
		public static void Copy(byte* src, ref IecStringEx dst)
		{
			byte*	pDst;

			pDst = dst.GetIecString();
			if (src != null)
			{
				Int16	length = 0;
				// Copying stops at the first zero byte or at dst.maximumLength, whichever comes
				// first, so an unterminated source is read for at most maximumLength bytes.
				for (int i=0; i<dst.maximumLength; i++)
				{
					if (src[i] == 0) break;
					pDst[i] = src[i];
					length++;
				}
				pDst[length] = 0;
				dst.currentLength = length;
			}
			else
			{
				// Empty string
				*pDst = 0;
				dst.currentLength = 0;
			}
		}

		public void Init(string value)
		{
			// currentLength is reset first, so a null value leaves the length at zero without
			// touching the data bytes.
			currentLength = 0;
			if (value != null)
			{
				byte*	pDst;
				Int32	count;

				pDst = GetIecString();
				count = value.Length;
				if (count > maximumLength)
				{
					count = maximumLength;
				}

				// string conversion from unicode to ASCII
				// See http://msdn2.microsoft.com/en-us/library/ms228998(VS.80).aspx
				fixed (char* pStr = value)
				{
					for (int i=0; i<count; i++)
					{
						pDst[i] = (byte)pStr[i];
					}
				}
				pDst[count] = 0;
				currentLength = (Int16)count;
			}
		}

		public void Init(string literal, bool throwStringException)
		{
			Copy(literal, ref this, throwStringException);
		}


		public void	Init(char c, int count)
		{
			byte*	pDst;

			pDst = GetIecString();

			if (count > maximumLength)
			{
				//check only for methods which will not throw an exception
				count = maximumLength;
			}
			else if (count < 0)
			{
				count = 0;
			}

			// For a zero count the memset is skipped and only the terminator is written.
			if (count > 0)
			{
				Eclr.Helper.Memset(pDst, (int)c, (uint) count);
			}
			pDst[count] = 0;
			currentLength = (Int16) count;
		}

		/// <summary>
		/// terminate runtime because an error output string is too short to carry the error message.
		/// Normal internal error registration (Eclr.ErrorLog.SetError) will not work, because
		/// it uses an error output string to save the error message.
		/// </summary>
		internal static void SetErrorOutputStringTooShort()
		{
			// The runtime is aborted because the regular error path itself needs an output string
			// to record the message.
			Eclr.ErrorLog.SetError((ushort)Eclr.Rennoren.ErrorCodes.ErrorQualifier, (ushort)Eclr.Rennoren.ErrorCodes.StrErrOutputTooShortIdentifier,
				Eclr.Rennoren.RennorenDomain.GetHandle());
			Eclr.Rennoren.RennorenDomain.Abort((ushort)Eclr.Rennoren.SystemEvents.ExcString);
		}

		// append method for IEC strings. The original value will be changed and return the
		// value after the operation

		public void Append(ref IecStringEx str)
		{
			Append(str.GetIecString(), str.currentLength);
		}

		/// <summary>
		/// Append one char to the string
		/// </summary>
		/// <param name="c"></param>
		public void	Append(char c)
		{
			// A character that does not fit is dropped silently, so the string never grows past
			// maximumLength.
			if (currentLength < maximumLength)
			{
				fixed (IecStringEx* pStr = &this)
				{
					byte*	pDst;

					pDst = (byte*)(pStr+1);
					pDst += currentLength;
					*pDst++ = (byte)c;
					*pDst = 0;
					currentLength++;
				}
			}
		}

		public void Append(string s)
		{
			int	n;

			n = s.Length;
			fixed (char* pStr = s)
			{
				for (int i=0; i<n; i++)
				{
					Append(@pStr[i]);
				}
			}
		}

		private void Append(byte* pSrc, int length)
		{
			int l;

			// The requested length is clamped to the remaining room; for example maximumLength 80
			// with currentLength 75 copies at most 5 bytes.
			l = maximumLength - currentLength;
			if (length > l) length = l;

			fixed (IecStringEx* pDstParam = &this)
			{
				byte*	pDst;

				// proceed to the end of the string
				pDst = (byte*)(pDstParam+1);
				pDst += currentLength;

				// move bytes
				Eclr.Helper.Move(pDst, pSrc, (uint) length);
				currentLength += (Int16)length;

				// append final zero byte
				pDst[length] = 0;
			}
		}

		private void Append(byte *pSrc)
		{
			byte*	p;
			int		length, n;

			p = pSrc;
			length = 0;

			// The source must be zero-terminated; its full length is scanned before truncation is
			// applied.
			while (*p != 0)
			{
				p++;
				length++;
			}

			n = maximumLength - currentLength;
			if (length > n) length = n;

			fixed (IecStringEx* pDstParam = &this)
			{
				byte*	pDst;

				// proceed to the end of the string
				pDst = (byte*)(pDstParam+1);
				pDst += currentLength;

				// move bytes
				Eclr.Helper.Move(pDst, pSrc, (uint) length);
				currentLength += (Int16) length;

				// append final null byte
				pDst[length] = 0;
			}
		}

		private void Append(byte asciiChar, int count)
		{
			int		l;

			l = maximumLength - currentLength;
			if (count > l) count = l;

			fixed (IecStringEx* pDstParam = &this)
			{
				byte*	pDst;

				// proceed to the end of the string
				pDst = (byte*)(pDstParam+1);
				pDst += currentLength;

				// A count of zero or less takes the single-byte branch and still writes one byte,
				// which the terminator then overwrites when count is zero.
				if (count > 1)
				{
					Eclr.Helper.Memset(pDst, (int)asciiChar, (uint) count);
				}
				else
				{
					*pDst = asciiChar;
				}
				currentLength += (Int16) count;

				// append final zero byte
				pDst[count] = 0;
			}
		}

		public static bool Equals(ref IecStringEx left, ref IecStringEx right)
		{
			// The length comparison is a cheap early reject; StrCmp then compares up to the
			// terminating zeros.
			if (left.currentLength == right.currentLength)
			{
				fixed (IecStringEx* pLeft = &left, pRight = &right)
				{
					byte*	pLeftStr;
					byte*	pRightStr;

					pLeftStr = (byte*)(pLeft+1);
					pRightStr = (byte*)(pRight+1);

					if (Eclr.Helper.StrCmp(pLeftStr, pRightStr) == 0) return true;
				}
			}
			return false;
		}

		public bool Format(string format, Int32 value)
		{
			IecString80	str;

			// The format text is limited to 80 characters by IecString80 and is truncated silently
			// beyond that.
			str = new IecString80(format);
			return Format(ref str.s, value, 0, false);
		}

		public unsafe bool Format(ref IecStringEx format, Int32 value, Int32 iecTypeCode = 0, bool append = false)
		{
			byte*	pFormat;
			int		specifier, preLength;
			byte*	p;
			int		numbers;

			// With append set, the formatted output is added to the existing content instead of
			// replacing it.
			if (!append) this.Empty();
			if (format.currentLength == 0)
			{
				if (value < 0)
				{
					// Negating int.MinValue overflows back to itself, but the cast to UInt32 still
					// yields 2147483648, the correct magnitude.
					this.FormatIntern('D', (UInt32)(-value), 0, true, iecTypeCode);
				}
				else
				{
					this.FormatIntern('D', (UInt32)value, 0, false, iecTypeCode);
				}
				return true;
			}

			specifier = 0;
			preLength = 0;

			pFormat = format.GetIecString();
			while (*pFormat != 0)
			{
				Int32	typeCode;
				// Add remaining bytes before special character
				typeCode = iecTypeCode;

				// typeCode is reset on each pass because ParseFormat may clear it for one
				// placeholder, for example after {0:X} with type 7.
				p = ParseFormat(pFormat, ref typeCode, ref preLength, ref specifier, out numbers);
				if (p == null) return false;

				if (preLength > 0)
				{
					// Literal text preceding the placeholder is copied from the format string
					// before the value is formatted.
					this.Append(pFormat, preLength);
				}
				if (specifier != 0)
				{
					// Only 'D' prints a minus sign; hex output of a negative value shows its two's
					// complement bits.
					if (value < 0 && specifier == 'D')
					{
						this.FormatIntern(specifier, (UInt32)(-value), numbers, true, typeCode);
					}
					else
					{
						this.FormatIntern(specifier, (UInt32)value, numbers, false, typeCode);
					}
				}

				pFormat = p;
			}
			return true;
		}

		public bool Format(string format, UInt32 value)
		{
			IecString80	str;

			str = new IecString80(format);
			return Format(ref str.s, value, 0, false);
		}

		public unsafe bool Format(ref IecStringEx format, UInt32 value, int iecTypeCode = 0, bool append = false)
		{
			byte*	pFormat;
			byte*	p;
			int		numbers;
			int		specifier;
			int		preLength;

			if (!append) this.Empty();
			if (format.currentLength == 0)
			{
				int	x = 'D';
				// Type code 7 prints hex by default, and FormatIntern then adds the 16# prefix.
				if (iecTypeCode == 7)
				{
					// Binary
					x = 'X';
				}
				this.FormatIntern(x, value, 0, false, iecTypeCode);
				return true;
			}

			specifier = 0;
			preLength = 0;

			pFormat = format.GetIecString();
			while (*pFormat != 0)
			{
				int	typeCode;

				typeCode = iecTypeCode;
				p = ParseFormat(pFormat, ref typeCode, ref preLength, ref specifier, out numbers);
				if (p == null) return false;

				if (preLength > 0)
				{
					this.Append(pFormat, preLength);
				}
				if (specifier != 0)
				{
					this.FormatIntern(specifier, value, numbers, false, typeCode);
				}

				pFormat = p;
			}
			return true;
		}


		public bool Format(string format, Int64 value)
		{
			IecString80	str;

			str = new IecString80(format);

			return Format(ref str.s, value, 0, false);
		}

		public unsafe bool Format(ref IecStringEx format, Int64 value, int iecTypeCode = 0, bool append = false)
		{
			byte*	pFormat;
			byte*	p;
			int		numbers;
			int		specifier;
			int		preLength;

			if (!append) this.Empty();
			if (format.currentLength == 0)
			{
				this.ToString('D', value, 0, iecTypeCode);
				return true;
			}

			specifier = 0;
			preLength = 0;

			pFormat = format.GetIecString();
			while (*pFormat != 0)
			{
				int	typeCode;

				typeCode = iecTypeCode;
				p = ParseFormat(pFormat, ref typeCode, ref preLength, ref specifier, out numbers);
				if (p == null) return false;

				if (preLength > 0)
				{
					this.Append(pFormat, preLength);
				}
				if (specifier != 0)
				{
					if (value < 0 && specifier == 'D')
					{
						this.FormatIntern64(specifier, (UInt64)(-value), numbers, true, typeCode);
					}
					else
					{
						this.FormatIntern64(specifier, (UInt64)value, numbers, false, typeCode);
					}
				}

				pFormat = p;
			}
			return true;
		}

		public bool Format(string format, UInt64 value)
		{
			IecString80	str;

			str = new IecString80(format);

			return Format(ref str.s, value, 0, false);
		}

		public unsafe bool Format(ref IecStringEx format, UInt64 value, int iecTypeCode = 0, bool append = false)
		{
			byte*	pFormat;
			byte*	p;
			int		numbers;
			int		specifier;
			int		preLength;

			if (!append) this.Empty();
			if (format.currentLength == 0)
			{
				int	s = 'D';
				if (iecTypeCode == 7)
				{
					// Binary
					s = 'X';
				}
				this.FormatIntern64(s, value, 0, false, iecTypeCode);
				return true;
			}

			specifier = 0;
			preLength = 0;

			pFormat = format.GetIecString();
			while (*pFormat != 0)
			{
				int	typeCode;

				typeCode = iecTypeCode;
				p = ParseFormat(pFormat, ref typeCode, ref preLength, ref specifier, out numbers);
				if (p == null) return false;

				if (preLength > 0)
				{
					this.Append(pFormat, preLength);
				}
				if (specifier != 0)
				{
					this.FormatIntern64(specifier, value, numbers, false, typeCode);
				}

				pFormat = p;
			}
			return true;
		}

		public bool Format(string format, Single value)
		{
			IecString80	str;

			str = new IecString80(format);
			return Format(ref str.s, value, 0, false);
		}

		public bool Format(string format, double value)
		{
			IecString80	str;

			str = new IecString80(format);
			return Format(ref str.s, value, 0, false);
		}


		public unsafe bool Format(ref IecStringEx format, Single value, int iecTypeCode = 0, bool append = false)
		{
			byte*	pFormat;
			byte*	p;
			int		numbers;
			int		specifier;
			int		preLength;

			if (!append) this.Empty();
			if (format.currentLength == 0)
			{
				this.FormatInternSingle('E', value, 0, -1);
				return true;
			}

			specifier = 0;
			preLength = 0;

			pFormat = format.GetIecString();
			while (*pFormat != 0)
			{
				int	typeCode;

				typeCode = iecTypeCode;
				p = ParseFormat(pFormat, ref typeCode, ref preLength, ref specifier, out numbers);
				if (p == null) return false;

				if (preLength > 0)
				{
					this.Append(pFormat, preLength);
				}
				if (specifier != 0)
				{
					// Floating-point values have no integer decimal form, so 'D' is mapped to
					// exponential notation.
					if (specifier == 'D') specifier = 'E';
					if (specifier == 'X' || specifier == 'x')
					{
						// Hex output prints the raw IEEE bit pattern of the float, not a converted
						// value.
						this.FormatIntern(specifier, *((UInt32*)&value), numbers, false, 0);
					}
					else
					{
						this.FormatInternSingle(specifier, value, 0, numbers);
					}
				}

				pFormat = p;
			}
			return true;
		}

		public unsafe bool Format(ref IecStringEx format, Double value, int iecTypeCode = 0, bool append = false)
		{
			byte*	pFormat;
			byte*	p;
			int		numbers;
			int		specifier;
			int		preLength;

			if (!append) this.Empty();
			if (format.currentLength == 0)
			{
				this.FormatInternDouble('E', value, 0, -1);
				return true;
			}

			specifier = 0;
			preLength = 0;

			pFormat = format.GetIecString();
			while (*pFormat != 0)
			{
				int	typeCode;

				typeCode = iecTypeCode;
				p = ParseFormat(pFormat, ref typeCode, ref preLength, ref specifier, out numbers);
				if (p == null) return false;

				if (preLength > 0)
				{
					this.Append(pFormat, preLength);
				}
				if (specifier != 0)
				{
					if (specifier == 'D') specifier = 'E';
					if (specifier == 'X' || specifier == 'x')
					{
						this.FormatIntern64(specifier, *((UInt64*)&value), numbers, false, 0);
					}
					else
					{
						this.FormatInternDouble(specifier, value, 0, numbers);
					}
				}
				pFormat = p;
			}
			return true;
		}

		public unsafe void	Concat(UInt32 value1, UInt32 value2, char delimiter)
		{
			ByteBuffer80	s;
			byte*			p;
			byte*			p1;

			s = new ByteBuffer80();
			// Digits are written backwards from offset 50 of the 80-byte buffer, which holds the
			// ten digits of any UInt32.
			p1 = (byte*) &s + 50;
			p = ToDecimal(p1, value1);
			Append(p, (int)(p1 - p));
			Append((byte)delimiter, 1);
			p = ToDecimal(p1, value2);
			Append(p, (int)(p1 - p));
		}

		// Join 3 unsigned dwords with a delimiter
		public unsafe void	Concat(UInt32 value1, UInt32 value2, UInt32 value3, char delimiter)
		{
			ByteBuffer80	s;
			byte*			p;
			byte*			p1;

			Concat(value1, value2, delimiter);
			Append((byte)delimiter, 1);

			s = new ByteBuffer80();
			p1 = (byte*) &s + 50;
			p = ToDecimal(p1, value3);
			Append(p, (int)(p1 - p));
		}

		// Join 4 unsigned dowards to two groups of 2 dwords, separated by a delimiter
		public void	Concat(UInt32 value1, UInt32 value2, UInt32 value3, UInt32 value4, char delimiter)
		{
			Concat(value1, value2, delimiter);
			Append((byte)delimiter, 1);
			Concat(value3, value4, delimiter);
		}

		/// <summary>
		/// Print an integer in the passed format
		/// </summary>
		/// <remarks>Format options : D, X, x</remarks>
		/// <param name="specifier">Output Format</param>
		/// <param name="value">Integer value</param>
		public void ToString(char specifier, Int32 value, Int32 numbers = 0)
		{
			if (value < 0 && specifier == 'D')
			{
				FormatIntern('D', (UInt32)(-value), numbers, true, 0);
			}
			else
			{
				FormatIntern(specifier, (UInt32)value, numbers, false, 0);
			}
		}

		/// <summary>
		/// Print an integer in the passed format
		/// </summary>
		/// <remarks>Format options : D, X, x</remarks>
		/// <param name="specifier">Output Format</param>
		/// <param name="value">Unsigned integer value</param>
		public void ToString(char specifier, UInt32 value, Int32 numbers = 0)
		{
			FormatIntern(specifier, value, numbers, false, 0);
		}

		/// <summary>
		/// Print an integer in the passed format
		/// </summary>
		/// <remarks>Format options : D, X, x</remarks>
		/// <param name="specifier">Output Format</param>
		/// <param name="value">Long value</param>
		public void ToString(char specifier, Int64 value, Int32 numbers = 0, Int32 iecTypeCode = 0)
		{
			if (value < 0)
			{
				if (specifier == 'D')
				{
					UInt64 v;

					v = (UInt64)(-value);
					// Magnitudes above int.MaxValue take the 64-bit path; smaller ones use the
					// cheaper 32-bit formatter.
					if (v > int.MaxValue)
					{
						this.FormatIntern64('D', v, numbers, true, iecTypeCode);
					}
					else
					{
						FormatIntern('D', (UInt32)v, numbers, true, iecTypeCode);
					}
				}
				else
				{
					this.FormatIntern64(specifier, (UInt64)value, numbers, false, iecTypeCode);
				}
			}
			else if (value > int.MaxValue)
			{
				this.FormatIntern64(specifier, (UInt64)value, numbers, false, iecTypeCode);
			}
			else
			{
				this.FormatIntern(specifier, (UInt32)value, numbers, false, iecTypeCode);
			}
		}

		/// <summary>
		/// Print an integer in the passed format
		/// </summary>
		/// <remarks>Format options : D, X, x</remarks>
		/// <param name="specifier">Output Format</param>
		/// <param name="value">Unsigned long value</param>
		public void ToString(char specifier, UInt64 value, int numbers = 0)
		{
			if (value > int.MaxValue)
			{
				this.FormatIntern64(specifier, value, numbers, false, 0);
			}
			else
			{
				this.FormatIntern(specifier, (UInt32)value, numbers, false, 0);
			}
		}

		/// <summary>
		/// Convert double value to string
		/// </summary>
		/// <param name="specifier">Format specifier. Currently E or e</param>
		/// <param name="value">Value to convert</param>
		/// <param name="width">Minimum width</param>
		/// <param name="precision">Precision. the number of digits behind the decimal point</param>
		public void ToString(char specifier, Double value, Int32 width = 0, Int32 precision = 0)
		{
			FormatInternDouble(specifier, value, width, precision);
		}


		/// <summary>
		/// Convert single value to string
		/// </summary>
		/// <param name="specifier">Format specifier. Currently E or e</param>
		/// <param name="value">Value to convert</param>
		/// <param name="width">Minimum width</param>
		/// <param name="precision">Precision. the number of digits behind the decimal point</param>
		public void ToString(char specifier, Single value, Int32 width = 0, Int32 precision = 0)
		{
			FormatInternSingle(specifier, value, width, precision);
		}



		/// <summary>
		/// Implementation of unsigned integer format helper dunction
		/// </summary>
		/// <param name="specifier">Format: D, X, x</param>
		/// <param name="value">Unsigned integer value</param>
		/// <param name="numbers">Minimum number of digits</param>
		/// <param name="isNeg">Is negative value?</param>
		unsafe private void FormatIntern(int specifier, UInt32 value,
			int numbers, bool isNeg, int iecTypeCode = 0)
		{
			// Type codes 2 and 3 mask the value to 8 or 16 bits; codes 10 and 11 wrap it in a T#
			// or LT# prefix and a unit suffix.
			switch (iecTypeCode)
			{
				case 2:
				{
					value &= 0xff;
					break;
				}
				case 3:
				{
					value &= 0xffff;
					break;
				}
				case 7:
				{
					if (specifier == 'X' || specifier == 'x')
					{
						this.Append("16#");
					}
					break;
				}
				case 10:
				{
					Append("T#");
					break;
				}
				case 11:
				{
					this.Append("LT#");
					break;
				}
				default:
				{
					break;
				}
			}

			Char			fill;
			ByteBuffer80	s;
			byte*			p;
			byte*			p1;
			int				n;

			fill = '0';
			s = new ByteBuffer80();
			p1 = (byte*) &s + 50;
			p = p1;

			if (specifier == 'D')
			{
				// The minus sign is appended ahead of any zero padding, so -5 with numbers 3 gives
				// "-005".
				if (isNeg) this.Append((byte)'-', 1);
				p = ToDecimal(p1, value);
			}
			else if (specifier == 'X')
			{
				p = ToHex2(p1, value);
			}
			else if (specifier == 'x')
			{
				p = ToHex(p1, value);
			}
			else if (specifier == 'C')
			{
				// 'C' emits the low byte of the value as a single raw character and pads it with
				// spaces rather than zeros.
				p--;
				*p = (byte)value;
				fill = ' ';
			}

			n = (int)(p1 - p);
			// numbers is the minimum field width; for example value 42 with numbers 5 gives three
			// fill bytes, "00042".
			numbers -= n;
			if (numbers > 0)
			{
				Append((byte)fill, numbers);
			}
			Append(p, n);

			switch (iecTypeCode)
			{
				case 10:
				{
					Append(" ms");
					break;
				}
				case 11:
				{
					Append(" ns");
					break;
				}

				default:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Implementation of unsigned long format helper dunction
		/// </summary>
		/// <param name="specifier">Format: D, X, x</param>
		/// <param name="value">Unsigned long value</param>
		/// <param name="numbers">Minimum number of digits</param>
		/// <param name="isNeg">Is negative value?</param>
		unsafe private void FormatIntern64(int specifier, UInt64 value,
			int numbers, bool isNeg, int iecTypeCode = 0)
		{
			switch (iecTypeCode)
			{
				case 7:
				{
					if (specifier == 'X' || specifier == 'x')
					{
						this.Append("16#");
					}
					break;
				}
				case 10:
				{
					Append("T#");
					break;
				}
				case 11:
				{
					this.Append("LT#");
					break;
				}
				default:
				{
					break;
				}
			}

			Char			fill;
			ByteBuffer80	s;
			byte*			p;
			byte*			p1;
			int				n;

			fill = '0';
			s = new ByteBuffer80();
			p1 = (byte*) &s + 50;
			p = p1;
			// Every specifier that is below 'X' and not 'C', including 'D', is formatted as
			// decimal here.
			if (specifier < 'X')
			{
				if (specifier == 'C')
				{
					p--;
					*p = (byte)value;
					fill = ' ';
				}
				else
				{
					if (isNeg) this.Append((byte)'-', 1);
					p = ToDecimal64(p1, value);
				}
			}
			else if (specifier == 'X')
			{
				// Values that fit in 32 bits use the 32-bit hex routine; only wider ones take the
				// 64-bit loop.
				if (value <= UInt32.MaxValue)
				{
					p = ToHex2(p1, (UInt32)value);
				}
				else
				{
					p = ToHex64(p1, value, 'A');
				}
			}
			else if (specifier == 'x')
			{
				if (value <= UInt32.MaxValue)
				{
					p = ToHex(p1, (UInt32)value);
				}
				else
				{
					p = ToHex64(p1, value, 'a');
				}
			}


			n = (int)(p1 - p);
			numbers -= n;
			if (numbers > 0)
			{
				Append((byte)fill, numbers);
			}
			Append(p, n);

			switch (iecTypeCode)
			{
				case 10:
				{
					Append(" ms");
					break;
				}
				case 11:
				{
					Append(" ns");
					break;
				}

				default:
				{
					break;
				}
			}
		}

		// Implementation of double format helper function
		//
		// specifier: Format E, F, e, f
		// value: Double value
		// width: Minimum width
		// precision: Number of digits behind the decimal point
		unsafe private void FormatInternDouble(int specifier, Double value,
			int width, int precision)
		{
			if (Double.IsNaN(value))
			{
				Append('N');
				Append('a');
				Append('N');
			}
			else
			{
				ByteBuffer500	bSpecString;
				byte*			pSpecString;
				byte*			pDst;

				bSpecString = new ByteBuffer500();
				pSpecString = (byte*)&bSpecString;

				// A printf-style spec such as "%8.3lE" is built in the buffer start, and the
				// result is written right after its terminating zero.
				pDst = pSpecString;
				*pDst++ = (byte)'%';

				if (width > 0)
				{
					//
					// Set minimum width of formatted string
					//
					pDst = IecStringEx.Int1_99ToString(pDst, width);
				}

				if (precision >= 0)
				{
					//
					// Set precision. the number of digits behind the decimal point
					//
					*pDst++ = (byte)'.';
					pDst = IecStringEx.Int1_99ToString(pDst, precision);
				}

				*pDst++ = (byte)'l';
				*pDst++ = (byte)specifier;
				*pDst++ = (byte)0;

				// pDst now points just past the spec's zero byte, so the converted text lands
				// there and Append reads it back from the same place.
				Eclr.Helper.DtoS(pDst, pSpecString, value);

				//
				// Get the next Information in the buffer and append the bytes to
				// the already given string
				//
				Append(pDst);
			}
		}


		// Implementation of single format helper function
		//
		// specifier: Format E, F, e, f
		// value: Single value
		// width: Minimum width
		// precision: Number of digits behind the decimal point
		unsafe private void FormatInternSingle(int specifier, Single value,
			int width, int precision)
		{
			if (Single.IsNaN(value))
			{
				Append('N');
				Append('a');
				Append('N');
			}
			else
			{
				ByteBuffer160	bSpecString;
				byte*			pSpecString;
				byte*			pDst;

				bSpecString = new ByteBuffer160();
				pSpecString = (byte*)&bSpecString;

				pDst = pSpecString;
				*pDst++ = (byte)'%';

				if (width > 0)
				{
					//
					// Set minimum width of formatted string
					//
					pDst = IecStringEx.Int1_99ToString(pDst, width);
				}

				if (precision >= 0)
				{
					//
					// Set precision. the number of digits behind the decimal point
					//
					*pDst++ = (byte)'.';
					pDst = IecStringEx.Int1_99ToString(pDst, precision);
				}

				*pDst++ = (byte)specifier;
				*pDst++ = (byte)0;

				Eclr.Helper.FtoS(pDst, pSpecString, value);

				//
				// Get the next Information in the buffer and append the bytes to
				// the already given string
				//
				Append(pDst);
			}
		}

		// convert to unsigned integer
		unsafe private static byte* ToDecimal(byte* p, UInt32 value)
		{
			// The do/while loop writes at least one digit, so zero prints as "0".
			do
			{
				p--;
				*p = (byte) (48 + (value % 10));
				value /= 10;
			} while (value > 0);
			return p;
		}

		// convert to unsigned integer
		unsafe private static byte* ToHex(byte* p, UInt32 value)
		{
			do
			{
				int		b;

				p--;
				b = (int) (value & 0xf);
				if (b > 9)
				{
					*p = (byte) ('a' + (b-10));
				}
				else
				{
					*p = (byte) (48 + b);
				}
				value >>= 4;
			} while (value > 0);
			return p;
		}

		// convert to unsigned integer
		unsafe private static byte* ToHex2(byte* p, UInt32 value)
		{
			do
			{
				int		b;

				p--;
				b = (int) (value & 0xf);
				if (b > 9)
				{
					*p = (byte) ('A' + (b-10));
				}
				else
				{
					*p = (byte) (48 + b);
				}
				value >>= 4;
			} while (value > 0);
			return p;
		}

		// convert to unsigned integer
		unsafe private static byte* ToHex64(byte* p, UInt64 value, char a)
		{
			do
			{
				int	b;

				p--;
				b = (int) (value & 0xf);
				if (b > 9)
				{
					*p = (byte) (a + (b-10));
				}
				else
				{
					*p = (byte) (48 + b);
				}
				value >>= 4;
			} while (value > 0);
			return p;
		}

		// convert to unsigned integer
		unsafe private static byte* ToDecimal64(byte* p, UInt64 value)
		{
			do
			{
				p--;
				*p = (byte) (48 + (value % 10));
				value /= 10;
			} while (value > 0);
			return p;
		}


		/// <summary>
		/// Writes one or two ASCII digits and returns the advanced pointer; values above 98 are
		/// clamped to "99".
		/// </summary>
		internal static unsafe byte* Int1_99ToString(byte* p, int value)
		{
			// Negative values also land in this branch and produce a non-digit byte.
			if (value < 10)
			{
				int		i;

				i = value % 10;
				*p++ = (byte) (48 + i);
			}
			else if (value < 99)
			{
				int		i;

				i = value / 10;
				*p++ = (byte) (48 + i);
				i = value % 10;
				*p++ = (byte) (48 + i);
			}
			else
			{
				// Value is greater than 99. Converted into '99').
				*p++ = (byte) '9';
				*p++ = (byte) '9';
			}

			return p;
		}


		/// <summary>
		/// Parse Format of formatted datatype
		/// </summary>
		/// <param name="pFormat">Pointer to formt string</param>
		/// <param name="iecTypeCode">IEC type code of value to print, zero, when not known</param>
		/// <param name="preLength">On success: Number of bytes preceeding format specifier. These bytes should be printed literally. Only valid, when return value is true</param>
		/// <param name="specifier">On success: Ascii value format char E, X or D and 0 when no format specifier was found. Only valid, when return value is true.</param>
		/// <param name="numbers">On success: Number of digits per part or -1. Only valid, when return value is true.</param>
		/// <returns>NULL on error or pointer position after parsed format string on success. The resturned value is only valid for 'preLength' and 'specifier' bytes passed behind the format string.</returns>
		unsafe private static byte* ParseFormat(byte* pFormat, ref int iecTypeCode, ref int preLength,
			ref int specifier, out int numbers)
		{
			int		decimals;
			byte*	p;

			specifier = 0;
			// numbers stays -1 when no width is given, which the float formatters take as "use the
			// default precision".
			numbers = -1;
			preLength = 0;
			decimals = 0;


			p = pFormat;

			// Scan for format specifier start
			while (*p != 0 && *p != (byte)'{') { p++; preLength++; }

			if (*p == (byte)'{' && p[1] == (byte)'0')
			{
				p += 2;
				if (*p == (byte)'}')
				{
					specifier = 'D';
					if (iecTypeCode == 7)
					{
						specifier = 'X';
					}
					p++;
					return p;
				}
				else if (*p == (byte)':')
				{
					int		spec;
					int		upperSpec;

					p++;
					spec = *p++;
					upperSpec = spec;
					// Folding to upper case lets the lower-case forms select the same branch,
					// while spec keeps the original case for hex digits and exponent letters.
					if (upperSpec >= 'a') upperSpec -= ('a' - 'A');

					if (upperSpec == 'D')
					{
						specifier = 'D';
						if (iecTypeCode > 0 )
						{
							if (iecTypeCode == 10 ||
								iecTypeCode == 11)
							{
								// An explicit D or X drops the T#/LT# time decoration, and X also
								// drops the 16# prefix of type 7.
								iecTypeCode = 0;
							}

						}
					}
					else if (upperSpec == 'X')
					{
						specifier = spec;
						if (iecTypeCode > 0 )
						{
							if (iecTypeCode == 7)
							{
								iecTypeCode = 0;
							}
							else if (iecTypeCode == 10 ||
								iecTypeCode == 11)
							{
								iecTypeCode = 0;
							}
						}
					}
					else if(upperSpec == 'E')
					{
						specifier = spec;
						// E and F default to 6 digits after the decimal point when no count
						// follows the letter.
						decimals = 6;
					}
					else if (upperSpec == 'F')
					{
						specifier = 'f';
						decimals = 6;
					}
					else if (upperSpec == 'I')
					{
						specifier = 'D';
						if (iecTypeCode > 0)
						{
							if (iecTypeCode == 7)
							{
								specifier = 'X';
								if (spec == 'i')
								{
									specifier = 'x';
								}
							}
							else if (iecTypeCode == 8)
							{
								specifier = 'E';
								decimals = 6;
								if (spec == 'i')	specifier = 'e';
							}
						}
					}
					else if (upperSpec == 'C' && iecTypeCode == 7)
					{
						//
						// single char format (mainly for binary data)
						//
						specifier = 'C';
					}
					else
					{
						return null;
					}
				}
				else
				{
					return null;
				}

				if (*p >= (byte)'0' && *p <= (byte)'9')
				{
					numbers = *p - 48;
					p++;
					while (*p >= (byte)'0' && *p <= (byte)'9')
					{
						int x = *p - 48;
						numbers = numbers*10 + x;
						p++;
					}
				}
				else if (decimals > 0)
				{
					numbers = decimals;
				}

				if (*p == (byte)'}')
				{
					p++;
					return p;
				}
			}
			else if (*p == 0)
			{
				// Reaching the end with no placeholder is success: the caller copies preLength
				// literal bytes and stops.
				return p;
			}
			// A '{' that is not followed by "0" and a valid placeholder makes the whole format
			// invalid.
			return null;
		}
	}
}
