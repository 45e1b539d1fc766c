namespace System.Iec61131Lib
{
	/// <summary>
	/// Scratch space of 80 bytes for the string formatters.
	/// </summary>
	internal unsafe struct ByteBuffer80
	{
		public fixed byte Bytes[80];
	}
}
