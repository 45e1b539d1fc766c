namespace System.Iec61131Lib
{
	public unsafe partial struct IecStringEx
	{
		/// <summary>
		/// The characters sit right after the 4-byte header.
		/// </summary>
		public byte* GetIecString()
		{
			fixed (IecStringEx* pS = &this)
			{
				return (byte*)(pS+1);
			}
		}
	}
}
