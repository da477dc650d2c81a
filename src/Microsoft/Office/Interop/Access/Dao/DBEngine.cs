/*
 * COM interface declaration for the DAO database engine, bound to its coclass.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Access.Dao
{
	[Guid("00000021-0000-0010-8000-00AA006D2EA4")]
	[ComImport]
	[CoClass(typeof(DBEngineClass))]
	public interface DBEngine : _DBEngine
	{
	}
}
