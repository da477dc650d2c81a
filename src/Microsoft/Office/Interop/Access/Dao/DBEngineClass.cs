using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Access.Dao
{
	// DAO.DBEngine.120
	[Guid("CD7791B9-43FD-42C5-AE42-8DD2811F0419")]
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	public class DBEngineClass
	{
	}
}
