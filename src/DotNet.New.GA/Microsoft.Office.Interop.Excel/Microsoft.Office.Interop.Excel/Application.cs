namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), DefaultMember("_Default"), TypeIdentifier]
    public interface _Application
    {
        bool Visible { [LCIDConversion(0), DispId(0x22e)] get; [DispId(0x22e), LCIDConversion(0)] [param: In] set; }
    }
}
