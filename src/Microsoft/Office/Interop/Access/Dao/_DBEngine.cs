/*
 * Embedded COM interop declaration of the DAO database engine interface. It exposes only the
 * Workspaces property and CompactDatabase, which Utility.CompactFile uses through the DBEngine
 * class.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Access.Dao
{
	[CompilerGenerated, TypeIdentifier, Guid("00000021-0000-0010-8000-00AA006D2EA4")]
	[ComImport]
	[DefaultMember("Workspaces")]
	public interface _DBEngine : _DAO
	{
		[DispId(0)]
		Workspaces Workspaces { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

		/// <summary>
		/// CompactFile passes only the source and destination names; the three optional locale and
		/// option arguments are left out.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1610809354)]
		void CompactDatabase([In, MarshalAs(UnmanagedType.BStr)] string SrcName, [In, MarshalAs(UnmanagedType.BStr)] string DstName, [In, Optional, MarshalAs(UnmanagedType.Struct)] object DstLocale, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Options, [In, Optional, MarshalAs(UnmanagedType.Struct)] object SrcLocale);
	}
}
