/*
 * Three class-level attributes each store a start address and size, given at construction and read
 * back through properties. A struct places an IecWString at offset zero inside a fixed 166-byte
 * layout and sets its capacity to 80 in both constructors and in ctor and rctor.
 */
using System;
using Eclr;
namespace System.Iec61131Lib {
    /// <summary>
    /// Applies only to classes; both values are stored exactly as passed, with no range check.
    /// </summary>
    [Eclr.Skip, AttributeUsage(AttributeTargets.Class)]
    public class AT_M1 : Attribute {
        private int startAddress, size;
        public AT_M1(int startAddress, int size) {this.startAddress = startAddress; this.size = size;}
        public int StartAddress {get {return startAddress;}}
        public int Size {get {return size;}}
    }
    [Eclr.Skip, AttributeUsage(AttributeTargets.Class)]
    public class AT_M2 : Attribute {
        private int startAddress, size;
        public AT_M2(int startAddress, int size) {this.startAddress = startAddress; this.size = size;}
        public int StartAddress {get {return startAddress;}}
        public int Size {get {return size;}}
    }
    [Eclr.Skip, AttributeUsage(AttributeTargets.Class)]
    public class AT_M3 : Attribute {
        private int startAddress, size;
        public AT_M3(int startAddress, int size) {this.startAddress = startAddress; this.size = size;}
        public int StartAddress {get {return startAddress;}}
        public int Size {get {return size;}}
    }
    
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=166)]
    public struct IecWString80 {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public IecWString s;
        /// <summary>
        /// Capacity and length are set before Init runs, so the string starts empty with an
        /// 80-character capacity.
        /// </summary>
        public IecWString80(string value) { s.m_cap = 80; s.m_len = 0; s.Init(value);}
        /// <summary>
        /// A count of zero or less empties the string instead of calling Init with c.
        /// </summary>
        public IecWString80(char c, int count = 0) { s.m_cap = 80; s.m_len = 0; if (count > 0) s.Init(c, count); else s.Empty(); }
        public void Empty() { s.Empty(); }
        public void Init(string value) { s.Init(value); }
        /// <summary>
        /// ctor and rctor only reset the capacity; length and contents stay unchanged.
        /// </summary>
        public void ctor() { s.m_cap = 80; }
        public void rctor() { s.m_cap = 80; }
        public override string ToString() {return s.ToString();}
    }
} // namespace System.Iec61131Lib
