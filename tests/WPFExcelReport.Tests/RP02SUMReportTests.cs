/*
 * Runs RP02SUMReport once per print type over a hand-built WBOrder table, then opens with NPOI the
 * .xls written for today. It checks the header date, the data rows from row 30 on, the per-factory
 * sums and the hidden rows between them. A LineListener on Trace collects the lines the report
 * writes for Excel. Printing and preview are thus checked as text.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using ReflectionStudio.Core.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class RP02SUMReportTests
    {
        /// <summary>
        /// Keeps only lines written with WriteLine; text from Write is dropped.
        /// </summary>
        private class LineListener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { Lines.Add(message); }
        }

        [Fact]
        public void Export_print_and_preview_write_the_sheet_and_hand_it_to_Excel()
        {
            IntexDatabase db = new IntexDatabase();
            // The same dictionary goes to both RP02SUMData and RP02SUMReport in the loop below.
            Dictionary<string, object> dicParamater = new Dictionary<string, object>
            {
                { "OracleDB", db.OracleDB }, { "proxy", db.proxy },
                { "Company", "ZENVAREL" }, { "ExcelFile", @"ZENVAREL\ZENVARELPlanningReport.xls" },
            };
            INTEXDataSet setUI = new INTEXDataSet();
            DataTable wbOrder = new DataTable("WBOrder");
            foreach (string name in "VKPAUFNUM KDKUNDNA VKPWUTERM STDBATCHNO ARTICLE SBEAMLENG SBEAMNO WEFTYARNSTATUS WBOrder WBFactoryName PBFactoryName PBRunning PBFinished PBWaiting PBPlan".Split(' '))
                wbOrder.Columns.Add(name);
            // The last four values of each row are PBRunning, PBFinished, PBWaiting and PBPlan, in
            // column order.
            wbOrder.Rows.Add("11-000101-001", "上海纺织", "20270115", "A1B1C1", "ART1-红-01", "1200", "4", "", "33-000301-001", "一厂", "一厂", 1, 0, 0, 2);
            wbOrder.Rows.Add("11-000101-001", "上海纺织", "20270115", "A1B1C1", "ART1-红-01", "800", "2", "", "33-000302-001", "二厂", "二厂", 0, 2, 1, 0);
            wbOrder.Rows.Add("11-000102-001", "杭州印染", "20270120", "A2B2C2", "ART2-蓝-01", "0", "0", "", "33-000303-001", "一厂", "一厂", 2, 1, 0, 1);
            setUI.Merge(wbOrder);
            LineListener excel = new LineListener();
            // Trace.Listeners is process-wide. The assembly-level CollectionBehavior runs tests
            // one at a time, so no other test writes into this listener.
            Trace.Listeners.Add(excel);
            // The file name carries today's date. Deleting it first makes the workbook read below
            // come from this run.
            string file = ExcelAgent.MapPath(@"Planning\织造\WB" + DateTime.Now.ToString("yyyyMMdd") + ".xls");
            File.Delete(file);

            foreach (string printType in new[] { "JustExcel", "DirectPrint", "OpenExcel" })
            {
                // as RP02SUM.GenerateReport joins them (its _app.Visible = false: Excel's embedded interop type is not for this assembly)
                RP02SUMData data = new RP02SUMData(dicParamater);
                RP02SUMReport report = new RP02SUMReport(dicParamater);
                report.dsSource = setUI;
                report.PrintType = printType;
                // The report uses the ExcelAgent of an RP02SUMData built from the same parameters.
                report.exAgent = data.exAgent;
                report.WriteExcelReport("EXCEL");
            }
            Trace.Listeners.Remove(excel);

            HSSFWorkbook workbook;
            using (FileStream fs = File.OpenRead(file))
                workbook = new HSSFWorkbook(fs);
            ISheet sheet = workbook.GetSheetAt(workbook.ActiveSheetIndex);
            // Turns the 1-based row and column used in the asserts into NPOI's 0-based indices and
            // reads the cell as text.
            Func<int, int, string> cell = (row, col) => sheet.GetRow(row - 1).GetCell(col - 1).ToString();
            // Month and day are formatted as plain ints, so they carry no leading zero.
            Assert.Equal(DateTime.Now.Year + "年" + DateTime.Now.Month + "月" + DateTime.Now.Day + "日", cell(2, 3));
            // The header sits on row 30, and the data start on row 31 in WBOrder's row order.
            Assert.Equal("客单号", cell(30, 1));
            Assert.Equal(new[] { "11-000101-001", "上海纺织", "20270115", "A1B1C1", "ART1-红-01", "1200", "4", "", "33-000301-001", "一厂", "一厂", "1", "0", "0", "2" },
                Enumerable.Range(1, 15).Select(col => cell(31, col)).ToArray());
            // Column 12 (running) is written as a number, not as text.
            Assert.Equal(CellType.Numeric, sheet.GetRow(30).GetCell(11).CellType);
            // Columns 12 to 15 on the sheet are running, waiting, finished and plan, so the
            // WBOrder values 0, 2, 1, 0 of this row read 0|1|2|0.
            Assert.Equal("33-000302-001|二厂|0|1|2|0", string.Join("|", new[] { 9, 11, 12, 13, 14, 15 }.Select(col => cell(32, col))));
            Assert.Equal("33-000303-001|一厂|2|0|1|1", string.Join("|", new[] { 9, 11, 12, 13, 14, 15 }.Select(col => cell(33, col))));
            // sums per factory: name, running, waiting, finished, plan
            Assert.Equal("一厂|3|0|1|3", string.Join("|", Enumerable.Range(10, 5).Select(col => cell(4, col))));
            Assert.Equal("二厂|0|1|2|0", string.Join("|", Enumerable.Range(10, 5).Select(col => cell(5, col))));
            // Rows 4 and 5 hold the two factories and stay visible, while rows 6 to 29, between
            // the sums and the header, are hidden.
            Assert.False(sheet.GetRow(3).ZeroHeight);
            Assert.False(sheet.GetRow(4).ZeroHeight);
            Assert.All(Enumerable.Range(6, 24), row => Assert.True(sheet.GetRow(row - 1).ZeroHeight));

            // the print run may fall in the minute before the preview run's sheet
            string[] asked = excel.Lines.Where(line => line.StartsWith("Excel")).ToArray();
            // JustExcel adds no such line. DirectPrint gives the 打印 line and OpenExcel the 显示
            // line, in that order.
            Assert.Equal(2, asked.Length);
            Assert.StartsWith("Excel 打印 " + file + " [", asked[0]);
            Assert.Equal("Excel 显示 " + file + " [" + sheet.SheetName + "]", asked[1]);
        }
    }
}
