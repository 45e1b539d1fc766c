namespace System.Iec61131Lib
{
	/// <summary>
	/// Scratch space of 80 chars for the string formatters.
	/// </summary>
	internal unsafe struct CharBuffer80
	{
		public fixed char Chars[80];
	}
}
