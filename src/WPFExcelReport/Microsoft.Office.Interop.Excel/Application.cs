/*
 * Declares the minimal COM interop interfaces for Excel: Application visibility and its Workbooks,
 * opening a workbook by filename, and printing it. ComImport, the GUIDs and TypeIdentifier let
 * these interfaces match Excel's embedded interop types.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), DefaultMember("_Default"), TypeIdentifier]
    public interface _Application
    {
        bool Visible { [LCIDConversion(0), DispId(0x22e)] get; [DispId(0x22e), LCIDConversion(0)] [param: In] set; }
        Workbooks Workbooks { get; }
    }

    [ComImport, Guid("000208DB-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Workbooks
    {
        _Workbook Open([In, MarshalAs(UnmanagedType.BStr)] string Filename);
    }

    [ComImport, Guid("000208DA-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Workbook
    {
        void PrintOut();
    }
}
