/*
 * Builds a DataSet with one table, ABPOS, whose columns come from three space-separated name lists
 * plus ABPERLKZ. Every column gets a default, so a newly added row already reads "" for text, "0"
 * for text-held numbers and 0 for decimals rather than DBNull. ABPOSDataTable lets the table be
 * enumerated directly as DataRow values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ReflectionStudio.Core.Database
{
    /// <summary>
    /// 界面数据集：表ABPOS带着各报表读写的字段和默认值
    /// </summary>
    public class INTEXDataSet : DataSet
    {
        //文本字段，默认""
        private const string TextColumns = "ABPAUFKRS ABPAUFLFD ABPAUFPOS ABPART ARTICLE BMBEM FFINISH FPRODUCER GLOOMNUM GPBORDER GPRODUCER GWARPYARNINFO GWBORDER GWEFTINFO KDKUNDNA LSNAME1 REMARK SIZEBATCHNO SPRODUCER STDBATCHNO VKPAUFKRS VKPAUFLFD VKPAUFNUM VKPAUFPOS VKPPOSTYP VWFARBE VWORDERNUM WBAUFKRS WBAUFLFD WBAUFPOS WBBTP WEFTYARNSTATUS WPRODUCER YARNUSAGE YPRODUCER";
        //查询按文本返回的数字，默认"0"
        private const string TextNumberColumns = "FMETER GISSUEDATE GMETER GPCNUM";
        //数字字段（日期yyyyMMdd，长度，数量），默认0
        private const string NumberColumns = "ABARESQTY ABEAMNO ABPLIEFDAT ABPSOLLMENGE1 ABPZUGET BEAMALENG FGETDATE FGWASTAGE FNGRDIFF FPCNUM GRAENDDATE GRALENG GREIGEPLANLENGTH GRPENDDATE GSTARTDATE JSACTDATE JSAENDDATE JSPENDDATE JSPLANDATE SBEAMDATE SBEAMLENG SBEAMNO SENDDATE VKPMENGE1 VKPNEUDAT VKPWUTERM VWAENDDATE VWPENDDATE VWPSTARTDATE WFAENDDATE WFPENDDATE YDAENDDATE YDPENDDATE";

        public ABPOSDataTable ABPOS { get; private set; }

        public INTEXDataSet()
        {
            DataSetName = "INTEXDataSet";
            ABPOS = new ABPOSDataTable();
            // Names are split on single spaces, so the lists must stay one space apart; a name
            // that appears twice, in one list or across two, makes Columns.Add throw
            // DuplicateNameException.
            foreach (string name in TextColumns.Split(' '))
                ABPOS.Columns.Add(name, typeof(string)).DefaultValue = "";
            foreach (string name in TextNumberColumns.Split(' '))
                ABPOS.Columns.Add(name, typeof(string)).DefaultValue = "0";
            foreach (string name in NumberColumns.Split(' '))
                ABPOS.Columns.Add(name, typeof(decimal)).DefaultValue = 0M;
            //未完成的订单
            ABPOS.Columns.Add("ABPERLKZ", typeof(string)).DefaultValue = " ";
            Tables.Add(ABPOS);
        }
    }

    public class ABPOSDataTable : DataTable, IEnumerable<DataRow>
    {
        public ABPOSDataTable()
            : base("ABPOS")
        {
        }

        public IEnumerator<DataRow> GetEnumerator()
        {
            // Rows.Cast yields the rows in Rows order, and the non-generic enumerator below
            // forwards here, so foreach and LINQ see the same sequence.
            return Rows.Cast<DataRow>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
