namespace System.Iec61131Lib
{
	/// <summary>
	/// Scratch space of 500 bytes for the string formatters.
	/// </summary>
	internal unsafe struct ByteBuffer500
	{
		public fixed byte Bytes[500];
	}
}
