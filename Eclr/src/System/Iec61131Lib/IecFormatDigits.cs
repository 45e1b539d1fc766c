/*
 * Keeps one IEC string that holds lowercase and uppercase hex digits and the bit-string and time
 * prefixes and suffixes, with static byte pointers into its buffer, so formatting code can pick a
 * digit by its value and copy fixed literals.
 */
using System.Iec61131Lib;
namespace System.Iec61131Lib
{
	internal static class IecFormatDigits {
		internal static IecString80 digitTable = new IecString80("0123456789abcdef"
				 +"0123456789ABCDEF"
				 +"_16#_T# ms_LT# ns"
				 ) ; 

		// table: 
		// "0123456789abcdef"	//  0
		// "0123456789ABCDEF"	// 16
		// "_16#"	//	   32
		// "_T#"	//	   36
		// " ms"	//	   39
		// "_"	//	   42
		// "LT#"	//	   43
		// " ns" ;	//	   46
		internal unsafe static byte *pDigits = digitTable.s.GetIecString() ;				// "0123456789abcdef"
		internal unsafe static byte *pDigits2 = pDigits + 16 ;							// "0123456789ABCDEF"
		/// <summary>
		/// Skips the '_' at 32, so this points at offset 33, "16#"; the segments have no terminator
		/// between them, so callers must know each one's length.
		/// </summary>
		internal unsafe static byte *pAnyBitPre	= pDigits2 + 17 ;								// "16#"
		internal unsafe static byte *pTimePre	= pAnyBitPre + 4 ;							//	   37
		internal unsafe static byte *pTimePost	= pTimePre + 2 ;								//	   39
		/// <summary>
		/// pTimePost (39) + 4 passes " ms_" to reach offset 43, "LT#".
		/// </summary>
		internal unsafe static byte *pLTimePre	= pTimePost + 4 ;								//	   43
		internal unsafe static byte *pLTimePost	= pLTimePre + 3 ;								//	   46


	}
}
