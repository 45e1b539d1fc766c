namespace System.Iec61131Lib {

    using System;
    using Eclr;

    /// <summary>
    /// Hide the C# accessor-methods for fields created by the C/C# fld/var properties.
    /// </summary>
    /// <remarks>
    /// Although fields can be made readonly by specifying an attribute at the field itself,
    /// the IL uses an accessor-method to access "readonly-fields" which has a private accessibility.
    /// </remarks>
    [Skip]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public class NameVisibleAttribute : Attribute {
        /// <summary>
        /// Read by tooling through IsVisible. This class only stores the flag.
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// Default is true
        /// </summary>
        public NameVisibleAttribute() {
           isVisible = true;
        }

        /// <summary>
        /// Constructor accepting boolean parameter.
        /// </summary>
        /// <param name="isVisible">True if the hidden methods should be generated.</param>
        public NameVisibleAttribute(bool isVisible) {
            this.isVisible = isVisible;
        }

        /// <summary>
        /// True if the hidden methods have to be generated.
        /// </summary>
        public bool IsVisible {
            get {
                return isVisible;
            }
        }
    }

    #region FUNCTION BLOCK

    [Skip]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class FUNCTION : Attribute {

        /// <summary>
        /// The IEC type name given to the attribute. It is only stored and returned.
        /// </summary>
        private string             m_sIecType;
        private bool 					   isInline;

        public FUNCTION(string iecType) {
            m_sIecType = iecType;
        }

        public string IecType {
            get {
                return m_sIecType;
            }
        }

        public bool IsInline
        {
        	get
        	{
        		return isInline;
        	}
        	set
        	{
        		isInline=value;
        	}
        }
    }
    #endregion

    #region FUNCTION_BLOCK

    [Skip]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class FUNCTION_BLOCK : Attribute {
        public FUNCTION_BLOCK(){
        }
    }
    #endregion

    /// <summary>
    /// ANY-Document
    /// </summary>
    public struct Any {
        /// <summary>
        /// An untyped reference for IEC ANY parameters: the address, the byte length, and the
        /// runtime type handle that identifies the value's type.
        /// </summary>
        unsafe public void* pValue;
        public UInt32  nLength;
        public UIntPtr pRuntimeTypeHandle;

        unsafe public Any(void* pValue, UInt32 nLength, UIntPtr pRuntimeTypeHandle) {
           this.pValue = pValue;
           this.nLength = nLength;
           this.pRuntimeTypeHandle = pRuntimeTypeHandle;
        }
    }



    /// <summary>
    /// The name of the driver which has to be registered into the runtime
    /// ExpBusIoStarterDriverName
    /// </summary>
    [Skip]
    [AttributeUsage(AttributeTargets.Class)]
    public class IODriver : Attribute {
        /// <summary>
        /// The driver name is stored exactly as given. No check is done here.
        /// </summary>
        string name;
        public IODriver(string name) {
            this.name = name;
        }

        public string Name {
            get {
                return name;
            }
        }
    }


    //namespace
    internal class NamespaceDoc {
    }
}
