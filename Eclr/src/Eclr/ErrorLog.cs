using System;
using System.Text;

namespace Eclr
{
    /// <summary>
    /// The controller's error log; here each entry is one line on standard error.
    /// </summary>
    public static unsafe class ErrorLog
    {
        public static void SetError(ushort qualifier, ushort identifier, ushort handle)
        {
            Console.Error.WriteLine("ErrorLog: qualifier 0x{0:X4} identifier 0x{1:X4} handle {2}", qualifier, identifier, handle);
        }

        /// <summary>
        /// length counts the message's terminating zero.
        /// </summary>
        public static void SetError(ushort qualifier, ushort identifier, ushort handle, ushort code, byte* message, ushort length)
        {
            Console.Error.WriteLine("ErrorLog: qualifier 0x{0:X4} identifier 0x{1:X4} handle {2} code 0x{3:X4} message {4}",
                qualifier, identifier, handle, code, new string((sbyte*)message, 0, length - 1, Encoding.ASCII));
        }
    }
}
