/*
 * Base for Excel reports. A report fills exAgent, then WriteExcelReport saves the file and,
 * depending on PrintType, stops there, prints the saved file or opens it in a visible Excel.
 * Neither constructor sets exAgent or reads its dictionary, so a subclass must assign exAgent
 * first.
 */
namespace WPFExcelReport
{
    using ReflectionStudio.Core.Events;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Excel报表基类
    /// </summary>
    public class BaseReport
    {
        public ArrayList columns = new ArrayList();
        public DataSet dsSource;
        public ExcelAgent exAgent;
        //JustExcel 只生成文件，DirectPrint 直接打印，OpenExcel 打开Excel预览
        public string PrintType = "JustExcel";

        public BaseReport()
        {
        }

        /// <summary>
        /// 参数（Company, ExcelFile）由各报表读取
        /// </summary>
        public BaseReport(Dictionary<string, object> dicParamater)
        {
        }

        /// <summary>
        /// 保存填好的报表，再按PrintType打印或打开预览
        /// </summary>
        public virtual void WriteExcelReport(string fileType)
        {
            try
            {
                // Saving first puts the file on disk for Excel to open; any exception, such as a
                // null exAgent, is only traced, so callers are not told.
                string strFile = exAgent.Save();
                Tracer.Verbose(fileType, strFile);
                if (PrintType == "DirectPrint")
                {
                    exAgent._app.Workbooks.Open(strFile).PrintOut();
                }
                if (PrintType == "OpenExcel")
                {
                    exAgent._app.Workbooks.Open(strFile);
                    exAgent._app.Visible = true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
    }
}
