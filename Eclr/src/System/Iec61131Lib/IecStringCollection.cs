using System;

namespace System.Iec61131Lib
{
	/// <summary>
	/// Implements a collection of IecString for the RENNOREN internal
	/// debugger.
	/// </summary>
	/// <remarks>This Class is only used if the DCG Option debug is set to true.</remarks>
	public class IecStringCollection : Eclr.DcgNonGeneric
	{
		private const bool DcgSkipInstanceCheck = true;

		// array of byteArrays
		private byte[][] iecStringTable;
		private static int iecStringEmpty;


		unsafe public IecStringCollection(int capacity)
		{
			this.iecStringTable = new byte[capacity][];
		}

		unsafe public void AddItem(int index, string dotnetString)
		{
			int	length;
			byte[] byteArray;

			length = dotnetString.Length;
			// Allocates the header, the characters and one terminator byte, matching the layout
			// IecStringEx expects.
			byteArray = new byte[length + sizeof(IecStringEx) + 1];

			fixed (byte* pByte = &byteArray[0])
			{
				IecStringEx* pString;

				pString = (IecStringEx*)pByte;
				// Capacity is set to exactly the source length, so Init copies the whole string
				// with no truncation.
				pString->maximumLength= (Int16)length;
				pString->Init(dotnetString);
			}

			this.iecStringTable[index] = byteArray;
		}

		unsafe public void AddItem(int index, ref IecStringEx iecString)
		{
			int	length;
			byte[] byteArray;

			length = iecString.currentLength;
			byteArray = new byte[length + sizeof(IecStringEx) + 1];

			fixed (byte* pByte = &byteArray[0])
			{
				IecStringEx* pString;

				pString = (IecStringEx*)pByte;
				// Capacity equals the source's current length, and Append relies on the zero
				// currentLength of the new array.
				pString->maximumLength= (Int16)length;
				pString->Append(ref iecString);
			}

			this.iecStringTable[index] = byteArray;
		}
	}
}
