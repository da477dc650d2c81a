/*
 * Empty COM interface declaration for the base DAO interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Access.Dao
{
	[Guid("0000000A-0000-0010-8000-00AA006D2EA4")]
	[ComImport]
	public interface _DAO
	{
	}
}
