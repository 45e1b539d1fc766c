/*
 * Static class whose memory pointer accessor returns a zero pointer.
 */
using System.Iec61131Lib;

namespace Eclr.Rennoren
{
	[AT_M1(3200, 128)]
	[Native()]
	static class M1_4
	{
		unsafe public static void*	GetMemPtr()
		{
			return (void*)0;
		}
	}
}
