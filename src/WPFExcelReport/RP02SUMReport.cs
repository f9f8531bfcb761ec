/*
 * Writes the planning summary workbook from the dataset's WBOrder table. WriteExcelReport opens
 * the template and creates a new sheet. FillInExcelData then writes one detail row per table row
 * from row 31 down, plus a per-producer totals block from row 4 in columns 10-14. HideNullRows
 * then hides summary rows whose range reads "0", and the base class finishes the write.
 * listSumByFactory is rebuilt on each fill and only accumulates those totals.
 */
namespace WPFExcelReport
{
    using ReflectionStudio.Core.Events;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Controls;

    public class RP02SUMReport : BaseReport
    {
        private string strCompany = "ZENVAREL";
        private string strExcelFile = "";
        private ArrayList listSumByFactory;

        public RP02SUMReport()
        {
        }

        /// <summary>
        /// Company and ExcelFile must both be in the dictionary, because a missing key throws from
        /// the indexer. The eight names are added in the same order as the first eight columns
        /// FillInExcelData writes for each row.
        /// </summary>
        public RP02SUMReport(Dictionary<string, object> dicParamater)
            : base(dicParamater)
        {
            strCompany = dicParamater["Company"].ToString().Trim();
            strExcelFile = dicParamater["ExcelFile"].ToString().Trim();

            this.columns.Add("VKPAUFNUM");
            this.columns.Add("KDKUNDNA");
            this.columns.Add("VKPWUTERM");
            this.columns.Add("STDBATCHNO");
            this.columns.Add("ARTICLE");
            this.columns.Add("SBEAMLENG");
            this.columns.Add("SBEAMNO");
            this.columns.Add("WEFTYARNSTATUS");
        }

        /// <summary>
        /// Reads its rows from dsSource's WBOrder table. Any exception, such as a missing column or
        /// an unparsable counter, is logged and stops the fill at that row, leaving the totals
        /// block unwritten.
        /// </summary>
        public void FillInExcelData(ArrayList columns, DataTable dtSoruce)
        {
            try
            {
                // Cell (2,3) gets today's date as year, month and day, without zero padding.
                exAgent.SetCellValue(2, 3, DateTime.Now.Year.ToString() + "年" + DateTime.Now.Month.ToString() + "月" + DateTime.Now.Day.ToString() + "日", false);

                listSumByFactory = new ArrayList();

                WVFactory factoryStaticist = null;
                DataTable dtWBOrder = dsSource.Tables["WBOrder"];
                // Detail rows start at row 31 and use columns 1-15, and the row advances once per
                // source row.
                int row = 31;
                int col = 1;
                foreach (DataRow dr in dtWBOrder.Rows)
                {
                    col = 1;
                    factoryStaticist = null;
                    string VKPAUFNUM = dr["VKPAUFNUM"].ToString();
                    string KDKUNDNA = dr["KDKUNDNA"].ToString();
                    string VKPWUTERM = dr["VKPWUTERM"].ToString();
                    string STDBATCHNO = dr["STDBATCHNO"].ToString();
                    string ARTICLE = dr["ARTICLE"].ToString();
                    string SBEAMLENG = dr["SBEAMLENG"].ToString();
                    string SBEAMNO = dr["SBEAMNO"].ToString();
                    string WEFTYARNSTATUS = dr["WEFTYARNSTATUS"].ToString();
                    string WBOrder = dr["WBOrder"].ToString().Trim();
                    string WBFactoryName = dr["WBFactoryName"].ToString();
                    string PBFactoryName = dr["PBFactoryName"].ToString();
                    // The counters are parsed from their string form with ToInt16, so an empty or
                    // non-numeric cell, or a value outside the Int16 range, throws.
                    int PBRunning = System.Convert.ToInt16(dr["PBRunning"].ToString());
                    int PBFinished = System.Convert.ToInt16(dr["PBFinished"].ToString());
                    int PBWaiting = System.Convert.ToInt16(dr["PBWaiting"].ToString());
                    int PBPlan = System.Convert.ToInt16(dr["PBPlan"].ToString());

                    exAgent.SetCellValue(row, col, VKPAUFNUM, false);
                    col++;
                    exAgent.SetCellValue(row, col, KDKUNDNA, false);
                    col++;
                    exAgent.SetCellValue(row, col, VKPWUTERM, false);
                    col++;
                    exAgent.SetCellValue(row, col, STDBATCHNO, false);
                    col++;
                    exAgent.SetCellValue(row, col, ARTICLE, false);
                    col++;
                    exAgent.SetCellValue(row, col, SBEAMLENG, false);
                    col++;
                    exAgent.SetCellValue(row, col, SBEAMNO, false);
                    col++;
                    exAgent.SetCellValue(row, col, WEFTYARNSTATUS, false);
                    col++;
                    exAgent.SetCellValue(row, col, WBOrder, false);
                    col++;
                    exAgent.SetCellValue(row, col, WBFactoryName, false);

                    col++;
                    exAgent.SetCellValue(row, col, PBFactoryName, false);

                    // Columns 12-15 hold PBRunning, PBWaiting, PBFinished and PBPlan in that
                    // order, which differs from the order the values are read above.
                    col++;
                    exAgent.SetCellValue(row, col, PBRunning, false);

                    col++;
                    exAgent.SetCellValue(row, col, PBWaiting, false);

                    col++;
                    exAgent.SetCellValue(row, col, PBFinished, false);

                    col++;
                    exAgent.SetCellValue(row, col, PBPlan, false);
                    col++;

                    // Totals are kept per PBFactoryName regardless of WBOrder. The first row for a
                    // producer creates its entry and later rows add to it, so PBRunning counts of
                    // 1 and 2 give a total of 3.
                    IEnumerable<WVFactory> fackList = this.listSumByFactory.Cast<WVFactory>().Where(wvFactory => wvFactory.PBFactoryName == PBFactoryName);
                    foreach (WVFactory wvFactory in fackList)
                    {
                        factoryStaticist = wvFactory;
                    }

                    if (factoryStaticist == null)
                    {
                        factoryStaticist = new WVFactory("",PBFactoryName);
                        factoryStaticist.PBFactoryName = PBFactoryName;
                        this.listSumByFactory.Add(factoryStaticist);
                    }

                    factoryStaticist.PBFinished += PBFinished;
                    factoryStaticist.PBRunning += PBRunning;
                    factoryStaticist.PBWaiting += PBWaiting;
                    factoryStaticist.PBPlan += PBPlan;

                    row++;
                }

                // Totals are written from row 4 down, one row per producer in first-seen order.
                // Columns 10-14 hold the name, then running, waiting, finished and plan.
                row = 4;
                foreach (WVFactory factorySum in this.listSumByFactory)
                {
                    col = 10;
                    exAgent.SetCellValue(row, col, factorySum.PBFactoryName, false);
                    col++;
                    exAgent.SetCellValue(row, col, factorySum.PBRunning, false);
                    col++;
                    exAgent.SetCellValue(row, col, factorySum.PBWaiting, false);
                    col++;
                    exAgent.SetCellValue(row, col, factorySum.PBFinished, false);
                    col++;
                    exAgent.SetCellValue(row, col, factorySum.PBPlan, false);
                    col++;
                    row++;
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception.StackTrace, exception);
            }
        }

        /// <summary>
        /// Checks a fixed span, rows 4-29 across columns 10-13. Each row whose range value reads
        /// "0" after trimming is hidden.
        /// </summary>
        private void HideNullRows()
        {
            int hideRowCount;

            try
            {
                hideRowCount = 0;
                int firstRow = 1;
                int lastRow = 1;
                int firstCol = 1;
                int lastCol = 1;
                object cellValue = exAgent.GetCellValue(1, 1);
                firstRow = 4;
                lastRow = 29;
                firstCol = 10;
                lastCol = 13;

                for (int row = firstRow; row <= lastRow; row++)
                {
                    cellValue = exAgent.GetRangeValue(row, row, firstCol, lastCol).Trim();
                    if ((string)cellValue == "0")
                    {
                        hideRowCount++;
                        exAgent.HideRows(row, firstCol, row, lastCol);
                    }
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception.StackTrace, exception);
            }
        }

        /// <summary>
        /// The template path and strExcelFile are fixed here, replacing the value set by the
        /// constructor. The output file name carries today's date as yyyyMMdd, and the sheet name
        /// is the short time string with its colons removed.
        /// </summary>
        public override void WriteExcelReport(string fileType)
        {
            Queue decQueue = new Queue();
            string swFile = "";
            string swWorkSheet = "";
            string spName = "RP02SUM";
            strExcelFile = "ZENVAREL\\ZENVARELPlanningReport.xls";
            string strSQLFilePath = "C:\\intex.w\\Report\\ZENVAREL\\ZENVARELPlanningReport.xls";
            exAgent.Open(strSQLFilePath);
            exAgent.Company = strCompany;
            exAgent.strExcelFile = strExcelFile;

            string strXlsPath = DateTime.Now.ToString("yyyyMMdd");
            swFile = "Planning\\织造\\WB" + strXlsPath + ".xls";
            swWorkSheet = DateTime.Now.ToShortTimeString().Replace(":", "");
            exAgent.CreateNewSheet(swFile, spName, swWorkSheet, "", "");
            // The sheet is created before filling, and HideNullRows runs only after the totals
            // block is written, so it checks the values just placed there.
            this.FillInExcelData(this.columns, dsSource.Tables["ABPOS"]);
            HideNullRows();

            base.WriteExcelReport(fileType);
        }
    }
}
