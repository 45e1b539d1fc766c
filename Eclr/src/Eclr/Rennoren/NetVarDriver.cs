using System;
using System.Iec61131Lib;

namespace Eclr.Rennoren
{
	/// <summary>
	/// Att to specified net variable driver
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class NetVarDriver : Attribute
	{
		/// <summary>
		/// The name is stored but not exposed by any member of this attribute.
		/// </summary>
		string name;

		public NetVarDriver(string name)
		{
			this.name = name;
		}
	}
}
