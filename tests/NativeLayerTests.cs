/*
 * Tests of the native-layer queries that run on .NET reflection. They cover the entry type of the
 * test host, IEC attribute markers on static fields matched by class name, and the project sign
 * built from CRC-32 values of the entry assembly. The nested PROGRAM attribute exists so that a
 * field can carry an attribute with that class name.
 */
using System;
using System.IO;
using System.IO.Hashing;
using System.Iec61131Lib;
using System.Reflection;
using Eclr.Rennoren;
using Xunit;

namespace Eclr.Tests
{
    public class NativeLayerTests
    {
        /// <summary>
        /// The compiled program's PROGRAM marker, found by its class name.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class PROGRAM : Attribute
        {
        }

        /// <summary>
        /// These fields carry the markers, or none in Plain's case, and their handles are passed to
        /// the queries.
        /// </summary>
        [FUNCTION_BLOCK]
        public static object Block;

        /// <summary>
        /// Obsolete is listed first, so PROGRAM sits at position 1 among the field's attributes.
        /// </summary>
        [Obsolete]
        [PROGRAM]
        public static object Program;

        public static object Plain;

        /// <summary>
        /// Turns the named public static field into the handle form that the queries take.
        /// </summary>
        static nuint Handle(string field)
        {
            return (nuint)typeof(NativeLayerTests).GetField(field).FieldHandle.Value;
        }

        [Fact]
        public void ResourceFindsTheEntryTypeTheIecFieldsAndNoGlobalRoot()
        {
            Assert.Equal(Assembly.GetEntryAssembly().EntryPoint.DeclaringType, Resource.GetProgramTaskRootType());
            Assert.True(Resource.FieldIsIECFunctionBlock(Handle("Block")));
            Assert.False(Resource.FieldIsIECFunctionBlock(Handle("Plain")));
            Assert.True(Resource.FieldIsIECProgram(Handle("Program")));
            // The test host is expected to give no global root type.
            Assert.Null(Resource.GetGlobalRootType());
            Assert.Same(typeof(Resource), TypeInfo.GetTypeFromHandle(TypeInfo.GetTypeAnsi("Eclr.Rennoren.Resource")));
        }

        [Fact]
        public void HasAttributeAnsiGivesThePositionAmongTheFieldsAttributes()
        {
            int index;
            Assert.True(FieldInfo.HasAttributeAnsi(Handle("Program"), "PROGRAM", out index));
            Assert.Equal(1, index);
            Assert.False(FieldInfo.HasAttributeAnsi(Handle("Program"), "TASK", out index));
            Assert.Equal(-1, index);
        }

        [Fact]
        public void ProjectInfoPublishesTheSignAndTheCompareData()
        {
            // cocrc.zip is deleted first, so the constructor finds no compare data.
            string compareData = Path.Combine(AppContext.BaseDirectory, "cocrc.zip");
            File.Delete(compareData);
            Assembly image = Assembly.GetEntryAssembly();
            // The expected sign holds the CRC-32 of the entry assembly's file in the high 32 bits
            // and the CRC-32 of its module version id in the low 32 bits.
            ulong sign = ((ulong)Crc32.HashToUInt32(File.ReadAllBytes(image.Location)) << 32)
                | Crc32.HashToUInt32(image.ManifestModule.ModuleVersionId.ToByteArray());

            ProjectInfo info = new ProjectInfo();
            Assert.Equal(sign, M1_6.m1_6.ProjectSign);
            Assert.Equal(0, M1_5.m1_5.IsProjectCompareDataAvailable);

            // With the file present and the sign cleared, Epilog must fill in the sign again and
            // report the compare data. The finally block removes the file even if Epilog throws.
            File.WriteAllBytes(compareData, new byte[] { 1 });
            M1_6.m1_6.ProjectSign = 0;
            try
            {
                info.Epilog(null);
            }
            finally
            {
                File.Delete(compareData);
            }
            Assert.Equal(sign, M1_6.m1_6.ProjectSign);
            Assert.Equal(1, M1_5.m1_5.IsProjectCompareDataAvailable);
        }
    }
}
