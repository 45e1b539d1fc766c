namespace System.Iec61131Lib
{
	/// <summary>
	/// Scratch space of 160 bytes for the string formatters.
	/// </summary>
	internal unsafe struct ByteBuffer160
	{
		public fixed byte Bytes[160];
	}
}
