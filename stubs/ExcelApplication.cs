// 替身(stand-in)：Microsoft Excel。本机没有Excel：报表由ExcelAgent用NPOI生成，
// 这里只替Excel真正打开保存好的文件，并为Excel要打印或显示的内容写一行日志(System.Diagnostics.Trace)。
namespace Microsoft.Office.Interop.Excel
{
    using NPOI.HSSF.UserModel;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    public class Application : _Application, Workbooks
    {
        private readonly List<Workbook> listWorkbooks = new List<Workbook>();
        private bool blnVisible;

        public bool Visible
        {
            get { return blnVisible; }
            set
            {
                // Only stores the flag and traces the open workbooks; in Excel, setting Visible to
                // true shows the application window.
                blnVisible = value;
                if (!value)
                {
                    return;
                }
                foreach (Workbook workbook in listWorkbooks)
                {
                    Trace.WriteLine("Excel 显示 " + workbook.Describe());
                }
            }
        }

        public Workbooks Workbooks
        {
            get { return this; }
        }

        public _Workbook Open(string Filename)
        {
            Workbook workbook = new Workbook(Filename);
            listWorkbooks.Add(workbook);
            return workbook;
        }
    }

    public class Workbook : _Workbook
    {
        private readonly string strFile;
        private readonly string strActiveSheet;

        public Workbook(string Filename)
        {
            using (FileStream fs = File.OpenRead(Filename))
            {
                HSSFWorkbook workbook = new HSSFWorkbook(fs);
                strActiveSheet = workbook.GetSheetName(workbook.ActiveSheetIndex);
            }
            strFile = Filename;
        }

        public string Describe()
        {
            return strFile + " [" + strActiveSheet + "]";
        }

        public void PrintOut()
        {
            // Only writes a trace line; Excel's PrintOut prints the workbook.
            Trace.WriteLine("Excel 打印 " + Describe());
        }
    }
}
