using System;

namespace System.Iec61131Lib
{
	[AttributeUsage(AttributeTargets.Constructor |AttributeTargets.Method)]
	[Eclr.Skip]
	internal class SkipBoundaryCheckAttribute : Attribute     {
		
		internal SkipBoundaryCheckAttribute() { } 
    	 }

	/// <summary>
	/// IEC String of maximum length 80 chars
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size =85)]
	public struct IecString80
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public IecStringEx		s;

		public IecString80(string value)
		{
			// maximumLength must be set before Init, because Init clamps the copied length to it.
			this.s.maximumLength = 80 ;
			this.s.currentLength = 0 ;
			this.s.Init(value) ;
		}

		public IecString80(char c, int count = 0)
		{
			this.s.maximumLength = 80;
			this.s.currentLength = 0;
			if (count > 0)
			{
				this.s.Init(c, count);
			}
			else this.s.Empty();
		}

		public void Empty()
		{
			this.s.Empty();
		}

		public void Init(string value) 
		{
			this.s.Init(value);
		}
		public void ctor()
		{
			this.s.maximumLength = 80;
		}

		public void rctor()
		{
			this.s.maximumLength = 80;
		}

		public override string ToString()
		{
			return this.s.ToString();
		}
	}


	/// <summary>
	/// Attribute marking a field or parameter as 'IEC Var Input'.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    [Eclr.Skip]
	public class VAR_INPUT : Attribute
	{
		private string	m_sIecType;
		private bool	m_bIsByReference;

		/// <summary>
		/// Constructor of the attribute class.
		/// </summary>
		/// <param name="iecType">type of the attributed var input</param>
		public VAR_INPUT(string iecType)
		{
			this.m_sIecType = iecType;
			this.m_bIsByReference = false ;
		}

		public VAR_INPUT(string sIecType, bool bIsByReference)
		{
			this.m_sIecType = sIecType;
			this.m_bIsByReference = bIsByReference; 
		}

		/// <summary>
		/// Returns the type of the attributed var input.
		/// </summary>
		public string IecType
		{
			get
			{
				return this.m_sIecType;
			}
		}

		public bool IsByReference
		{
			get
			{
				return (m_bIsByReference);
			}
		}
	}


	/// <summary>
	/// Attribute marking a field or parameter as 'IEC Var InOut'.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    [Eclr.Skip]
	public class VAR_IN_OUT : Attribute
	{
		private string		m_sIecType;

		/// <summary>
		/// Constructor of the attribute class.
		/// </summary>
		/// <param name="iecType">type of the attributed var input</param>
		public VAR_IN_OUT(string iecType)
		{
			this.m_sIecType = iecType;
		}

		/// <summary>
		/// Returns the type of the attributed var input.
		/// </summary>
		public string IecType
		{
			get
			{
				return this.m_sIecType;
			}
		}
	}

	/// <summary>
	/// Attribute marking a field or parameter as 'IEC Var output'.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    [Eclr.Skip]
	public class VAR_OUTPUT : Attribute
	{
		private string		m_sIecType;

		/// <summary>
		/// Constructor of the attribute class.
		/// </summary>
		/// <param name="iecType">type of the attributed var input</param>
		public VAR_OUTPUT(string iecType)
		{
			this.m_sIecType = iecType;
		}

		/// <summary>
		/// Returns the type of the attributed var input.
		/// </summary>
		public string IecType
		{
			get
			{
				return this.m_sIecType;
			}
		}
	}
}
