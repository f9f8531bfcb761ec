/*
 * Builds .xls reports with NPOI. Open loads the template, and CreateNewSheet copies one template
 * sheet into the report file's workbook and makes it current. The cell methods work on that sheet
 * with 1-based rows and columns, and Save writes the file. Open must come before CreateNewSheet,
 * and CreateNewSheet before any cell call or Save. BaseReport uses the Excel object in _app to
 * print or preview a saved file.
 */
namespace WPFExcelReport
{
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;
    using System;
    using System.Configuration;
    using System.IO;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Excel报表(.xls)：用NPOI读写，行列从1开始，同Excel
    /// </summary>
    public class ExcelAgent
    {
        public Excel._Application _app;
        public string Company = "";
        public string strExcelFile = "";

        private HSSFWorkbook wbTemplate;
        private HSSFWorkbook wbReport;
        private ISheet sheet;
        private string strReportFile = "";

        public ExcelAgent()
        {
            _app = new Excel.Application();
        }

        /// <summary>
        /// Windows路径映射到本机：盘符换成设置IntexDrive的目录（默认程序目录），相对路径也放在该目录下
        /// </summary>
        public static string MapPath(string strPath)
        {
            string strRoot = ConfigurationManager.AppSettings["IntexDrive"];
            if (string.IsNullOrEmpty(strRoot))
            {
                strRoot = AppDomain.CurrentDomain.BaseDirectory;
            }
            string strLocal = strPath.Replace('\\', Path.DirectorySeparatorChar);
            // A drive-letter prefix is dropped: "D:\Reports\a.xls" becomes "\Reports\a.xls".
            if (strLocal.Length > 1 && strLocal[1] == ':')
            {
                strLocal = strLocal.Substring(2);
            }
            // The leading separator is trimmed because Path.Combine returns a rooted second
            // argument as it is, which would drop strRoot; the example ends up as strRoot plus
            // Reports\a.xls.
            return Path.Combine(strRoot, strLocal.TrimStart(Path.DirectorySeparatorChar));
        }

        public void Open(string strTemplate)
        {
            // The stream is closed once NPOI has read it, and a later Open replaces the template.
            using (FileStream fs = File.OpenRead(MapPath(strTemplate)))
            {
                wbTemplate = new HSSFWorkbook(fs);
            }
        }

        /// <summary>
        /// 报表文件（没有则新建）加入模板工作表的副本，同名的替换；之后的单元格操作都在新工作表上
        /// </summary>
        public void CreateNewSheet(string strFile, string strTemplateSheet, string strNewSheet, string strHeader, string strFooter)
        {
            strReportFile = MapPath(strFile);
            wbReport = new HSSFWorkbook();
            // Reloading the existing file lets several calls add sheets to one report; if there is
            // no file, a new workbook is used.
            if (File.Exists(strReportFile))
            {
                using (FileStream fs = File.OpenRead(strReportFile))
                {
                    wbReport = new HSSFWorkbook(fs);
                }
            }
            int index = wbReport.GetSheetIndex(strNewSheet);
            // A same-named sheet is removed first so the copy can take its name.
            if (index >= 0)
            {
                wbReport.RemoveSheetAt(index);
            }
            ((HSSFSheet)wbTemplate.GetSheet(strTemplateSheet)).CopyTo(wbReport, strNewSheet, true, true);
            sheet = wbReport.GetSheet(strNewSheet);
            wbReport.SetActiveSheet(wbReport.GetSheetIndex(sheet));
            if (strHeader != "")
            {
                sheet.Header.Center = strHeader;
            }
            if (strFooter != "")
            {
                sheet.Footer.Center = strFooter;
            }
        }

        public void SetCellValue(int row, int col, object value, bool isFormula)
        {
            // Row and column are 1-based: (1, 1) is A1, at NPOI index (0, 0). Missing rows and
            // cells are created.
            IRow xlsRow = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            ICell cell = xlsRow.GetCell(col - 1) ?? xlsRow.CreateCell(col - 1);
            if (isFormula)
            {
                cell.SetCellFormula(value.ToString());
            }
            else if (value is string)
            {
                cell.SetCellValue((string)value);
            }
            else
            {
                cell.SetCellValue(Convert.ToDouble(value));
            }
        }

        public object GetCellValue(int row, int col)
        {
            ICell cell = sheet.GetRow(row - 1)?.GetCell(col - 1);
            // A missing row or cell reads as ""; numeric cells return a double, and any other cell
            // returns its ToString text.
            if (cell == null)
            {
                return "";
            }
            return cell.CellType == CellType.Numeric ? (object)cell.NumericCellValue : cell.ToString();
        }

        /// <summary>
        /// 区域内非空单元格的个数
        /// </summary>
        public string GetRangeValue(int row1, int row2, int col1, int col2)
        {
            int count = 0;
            // Bounds are inclusive and 1-based: rows 2–3 by columns 1–2 with only A2 and B3 filled
            // gives "2", and a start above its end gives "0".
            for (int row = row1; row <= row2; row++)
            {
                for (int col = col1; col <= col2; col++)
                {
                    if (GetCellValue(row, col).ToString().Trim() != "")
                    {
                        count++;
                    }
                }
            }
            return count.ToString();
        }

        public void HideRows(int row1, int col1, int row2, int col2)
        {
            // Rows row1 through row2 inclusive get zero height; missing rows are created first so
            // they can be hidden.
            for (int row = row1; row <= row2; row++)
            {
                (sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1)).ZeroHeight = true;
            }
        }

        /// <summary>
        /// 保存报表文件，返回本机路径
        /// </summary>
        public string Save()
        {
            // Creates the folder if needed and overwrites an existing file; strReportFile and
            // wbReport come from CreateNewSheet.
            Directory.CreateDirectory(Path.GetDirectoryName(strReportFile));
            using (FileStream fs = File.Create(strReportFile))
            {
                wbReport.Write(fs);
            }
            return strReportFile;
        }
    }
}
