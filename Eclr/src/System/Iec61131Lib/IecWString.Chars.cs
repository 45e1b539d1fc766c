namespace System.Iec61131Lib
{
    public partial struct IecWString
    {
        /// <summary>
        /// The characters sit right after m_cap and m_len.
        /// </summary>
        public unsafe char* GetChars()
        {
            fixed (IecWString* pS = &this)
            {
                return (char*)(pS + 1);
            }
        }
    }
}
