// The controller's clock, threading and image calls, with managed bodies for .NET.
// SetCPUAffinity is a stand-in: .NET cannot pin a managed thread on Linux.
using System.Diagnostics;
using System.IO;
using System.IO.Hashing;
using System.Reflection;
using System.Threading;

namespace Eclr
{
    public static class Environment
    {
        /// <summary>
        /// The 32-bit part of the image's two signs; valid only when the image could be read.
        /// </summary>
        public struct ImageHeader
        {
            public bool IsValid;
            public uint CodeSign;
            public uint MetaSign;
        }

        /// <summary>
        /// Free-running microsecond counter; it wraps at 2^32 like the controller's.
        /// </summary>
        public static uint GetMicroTickCount()
        {
            long ticks = Stopwatch.GetTimestamp();
            long frequency = Stopwatch.Frequency;
            // Whole seconds and the rest are scaled apart, so ticks * 1000000 cannot overflow.
            return (uint)(ticks / frequency * 1000000 + ticks % frequency * 1000000 / frequency);
        }

        public static bool IsThreading()
        {
            return true;
        }

        /// <summary>
        /// Stand-in: answers whether the core exists on this machine and pins nothing.
        /// </summary>
        public static bool SetCPUAffinity(Thread thread, int core)
        {
            return core < System.Environment.ProcessorCount;
        }

        /// <summary>
        /// The image is the running program's entry assembly: CodeSign is the CRC-32 of its file,
        /// MetaSign the CRC-32 of its module version id, so each build gets new signs.
        /// </summary>
        public static void GetImageHeader(out ImageHeader header)
        {
            header = new ImageHeader();
            Assembly image = Assembly.GetEntryAssembly();
            if (image != null && File.Exists(image.Location))
            {
                header.CodeSign = Crc32.HashToUInt32(File.ReadAllBytes(image.Location));
                header.MetaSign = Crc32.HashToUInt32(image.ManifestModule.ModuleVersionId.ToByteArray());
                header.IsValid = true;
            }
        }
    }
}
