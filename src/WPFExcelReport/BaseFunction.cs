/*
 * Base for report data collection. Each query method builds an OracleCommand from OracleDB but
 * never runs it; Connect2Proxy sends the command's SQL, type and parameter values to
 * proxy.GetDataSet. The first returned table is then cleaned in a fixed order: SetDefault fills
 * nulls, DivideBy100 scales stored amounts, and Decode turns stored text into Chinese. The table
 * is then merged under a fixed name into a new DataSet. Exceptions are only traced, so a failed
 * query yields an empty DataSet. BuildABPOS is the virtual per-row hook.
 */
namespace WPFExcelReport
{
    using ReflectionStudio.Core.Events;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OracleClient;
    using System.Globalization;
    using System.Text;
    using System.Windows.Controls;

    /// <summary>
    /// 数据采集基类：经报表服务(proxy)读取Intex数据
    /// </summary>
    public class BaseFunction
    {
        /// <summary>
        /// Used here only to create commands; nothing in this class opens the connection or
        /// executes on it.
        /// </summary>
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        public DataSet setResult;
        public ExcelAgent exAgent;
        public string ABPOS = "";
        public string Name = "";
        /// <summary>
        /// Used only as the trace source in BuildABPOS, and is 0 unless a caller sets it.
        /// </summary>
        public int ThreadID;

        public BaseFunction()
        {
        }

        public BaseFunction(Dictionary<string, object> DicGlobalPara)
        {
            // A missing "OracleDB" or "proxy" key throws KeyNotFoundException and a wrong type
            // throws InvalidCastException. Only this constructor creates exAgent, which also
            // creates an Excel Application object.
            OracleDB = (OracleConnection)DicGlobalPara["OracleDB"];
            proxy = (IntexReptServBLClient)DicGlobalPara["proxy"];
            exAgent = new ExcelAgent();
        }

        public BaseFunction(OracleConnection _OracleDB, IntexReptServBLClient _proxy, string _Name)
        {
            OracleDB = _OracleDB;
            proxy = _proxy;
            Name = _Name;
        }

        /// <summary>
        /// 把命令的语句、类型和参数值交给报表服务执行
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand Command)
        {
            Dictionary<string, object> dicParameters = new Dictionary<string, object>();
            foreach (OracleParameter parameter in Command.Parameters)
            {
                // Values are keyed by ParameterName, and the indexer overwrites, so a repeated
                // name keeps its last value instead of throwing.
                dicParameters[parameter.ParameterName] = parameter.Value;
            }
            // The SQL keeps its :name placeholders, so the dictionary keys must match them.
            return proxy.GetDataSet(Command.CommandText, Command.CommandType, dicParameters);
        }

        /// <summary>
        /// 空值：文本为""，数字为0
        /// </summary>
        public void SetDefault(DataTable dtData)
        {
            foreach (DataRow dwData in dtData.Rows)
            {
                foreach (DataColumn column in dtData.Columns)
                {
                    // String columns get "" and all other columns get the int 0, which numeric
                    // columns convert to their own type.
                    if (dwData[column] == DBNull.Value)
                    {
                        dwData[column] = column.DataType == typeof(string) ? (object)"" : 0;
                    }
                }
            }
        }

        public void DivideBy10(DataTable dtData, Queue qualifiedCol)
        {
            Divide(dtData, qualifiedCol, 10M);
        }

        public void DivideBy100(DataTable dtData, Queue qualifiedCol)
        {
            Divide(dtData, qualifiedCol, 100M);
        }

        public void DivideBy1000(DataTable dtData, Queue qualifiedCol)
        {
            Divide(dtData, qualifiedCol, 1000M);
        }

        /// <summary>
        /// 按列除，表中没有的列跳过，文本列保存为文本
        /// </summary>
        private void Divide(DataTable dtData, Queue qualifiedCol, decimal divisor)
        {
            // The Queue is only enumerated, not dequeued, so it keeps its names and can be reused;
            // names the table lacks are skipped.
            foreach (string column in qualifiedCol)
            {
                if (!dtData.Columns.Contains(column))
                {
                    continue;
                }
                foreach (DataRow dwData in dtData.Rows)
                {
                    // Blank or whitespace cells stay as they are; any other text must parse as a
                    // decimal in the current culture, or FormatException is thrown.
                    if (dwData[column].ToString().Trim() != "")
                    {
                        // 12345 / 100 gives 123.45; a string column stores that decimal back as
                        // its text, and a decimal column stores it as the number.
                        dwData[column] = Convert.ToDecimal(dwData[column]) / divisor;
                    }
                }
            }
        }

        public string Right(string strValue, int length)
        {
            // Takes the last length characters, or the whole string if it is shorter:
            // Right("ABCDE", 3) is "CDE" and Right("AB", 3) is "AB". A negative length throws
            // ArgumentOutOfRangeException.
            return strValue.Substring(Math.Max(0, strValue.Length - length));
        }

        /// <summary>
        /// 日期控件的日期，格式yyyyMMdd
        /// </summary>
        public string GetDate(object sender)
        {
            // sender must be a DatePicker; no selected date gives "", not a default date.
            DateTime? date = ((DatePicker)sender).SelectedDate;
            return date.HasValue ? date.Value.ToString("yyyyMMdd") : "";
        }

        public DateTime GetDate(string yyyyMMdd)
        {
            // Surrounding spaces are trimmed, then exactly eight digits forming a real date are
            // required; "" or "0" throws FormatException.
            return DateTime.ParseExact(yyyyMMdd.Trim(), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 各报表重写，生成一条记录的数据
        /// </summary>
        public virtual void BuildABPOS(DataRow dwABPOS)
        {
            // Needs the ABPAUFKRS, ABPAUFLFD and ABPAUFPOS columns, or the row indexer throws; the
            // trace reads KRS.LFD.POS under ThreadID.
            Tracer.Verbose(ThreadID.ToString(), "BuildABPOS:" + dwABPOS["ABPAUFKRS"].ToString() + "." + dwABPOS["ABPAUFLFD"].ToString() + "." + dwABPOS["ABPAUFPOS"].ToString());
        }

        /// <summary>
        /// 本订单留位到的订单（ABAUFM），客单带客户、数量、标准批号、交期
        /// </summary>
        public virtual DataSet GetVKPOS(DataRow dwABPOS)
        {
            DataSet dsRst = new DataSet();
            try
            {
                OracleCommand Command = OracleDB.CreateCommand();
                // Only ABAUFM rows with ABAVKAUFTYP 'K' can join VKPOS, so the others carry nulls
                // that SetDefault replaces. ABARESQTY is ABASANZSTK × ABASSTKLG × 0.001 / 0.9144,
                // rounded to one place: 2 and 50000 give 100 / 0.9144 = 109.36, so 109.4.
                Command.CommandText = "SELECT DISTINCT ABAVKAUFTYP,ABAVKAUFKRS,ABAVKAUFLFD,ABAVKAUFPOS,KDKUNDNA,Round(ABASANZSTK*ABASSTKLG*0.001/0.9144,1) AS ABARESQTY,VKPKDARTNR||VKPKDBEZ||VKPKDFARBNR AS STDBATCHNO,VKPWUTERM,VKPMENGE1,SUBSTR(SDDATEN,2,10) AS VKPPOSTYP"
                    + " FROM ABAUFM A LEFT JOIN VKPOS K ON A.ABAVKAUFTYP='K' AND K.VKPAUFKRS=A.ABAVKAUFKRS AND K.VKPAUFLFD=A.ABAVKAUFLFD AND K.VKPAUFPOS=A.ABAVKAUFPOS"
                    + " LEFT JOIN KDSTAMM ON KDKUNDNR=VKPKUNDNR"
                    + " LEFT JOIN SDDAT ON VKPMANDANT = SUBSTR(SDKEY,1,2) AND VKPPOSTYP = SUBSTR(SDKEY,3,3) AND SDSA = '0253' AND SUBSTR(SDKEY,24,1) = 'V'"
                    + " WHERE A.ABAAUFKRS=:ABPAUFKRS AND A.ABAAUFLFD=:ABPAUFLFD AND A.ABAAUFPOS=:ABPAUFPOS";
                Command.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                Command.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                Command.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                DataSet dsABAUFM = Connect2Proxy(Command);
                // A result without tables is skipped, and an empty DataSet is returned.
                if (dsABAUFM.Tables.Count > 0)
                {
                    DataTable dtABAUFM = dsABAUFM.Tables[0];
                    // The name set before Merge is what dsRst.Tables["ABAUFM"] finds afterwards.
                    dtABAUFM.TableName = "ABAUFM";
                    SetDefault(dtABAUFM);
                    Queue qualifiedCol = new Queue();
                    qualifiedCol.Enqueue("VKPMENGE1");
                    DivideBy100(dtABAUFM, qualifiedCol);
                    Decode(dtABAUFM, "KDKUNDNA", "STDBATCHNO", "VKPPOSTYP");
                    dsRst.Merge(dsABAUFM);
                }
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }

        /// <summary>
        /// 留位到本订单（OrderNum不为空时为该订单）的订单（ABAUFM）：类型、供应商、日期、数量、颜色、织造单
        /// </summary>
        public virtual DataSet GetReservedOrder(DataRow dwABPOS, ref ArrayList listDIOrder, ref ArrayList listPROrder, string OrderNum = "")
        {
            DataSet dsRst = new DataSet();
            try
            {
                string sAUFKRS = dwABPOS["ABPAUFKRS"].ToString();
                string sAUFLFD = dwABPOS["ABPAUFLFD"].ToString();
                string sAUFPOS = dwABPOS["ABPAUFPOS"].ToString();
                if (OrderNum.Trim() != "")
                {
                    // OrderNum is cut by position into indexes 0–1, 3–8 and 10–12, skipping the
                    // characters at 2 and 9, so "AB-123456-001" gives AB, 123456 and 001. A string
                    // shorter than 13 characters throws, and the catch then returns an empty
                    // DataSet.
                    sAUFKRS = OrderNum.Substring(0, 2);
                    sAUFLFD = OrderNum.Substring(3, 6);
                    sAUFPOS = OrderNum.Substring(10, 3);
                }
                OracleCommand Command = OracleDB.CreateCommand();
                // The reverse of GetVKPOS: finds orders whose ABAUFM rows point to this order
                // through ABAVKAUF*, with supplier name, colour text and ABADI key, sorted by
                // order key.
                Command.CommandText = "SELECT DISTINCT P.ABPAUFART,P.ABPAUFKRS,P.ABPAUFLFD,P.ABPAUFPOS,LSNAME1 AS EXTPRODUCER,P.ABPEALFM,P.ABPWVDAT,P.ABPLIEFDAT,P.ABPERLDAT,P.ABPSOLLMENGE1,P.ABPSOLLMENGE8,BSFBEZ,M.ABADIAUFKRS,M.ABADIAUFLFD,M.ABADIAUFPOS"
                    + " FROM ABAUFM M JOIN ABPOS P ON P.ABPAUFKRS=M.ABAAUFKRS AND P.ABPAUFLFD=M.ABAAUFLFD AND P.ABPAUFPOS=M.ABAAUFPOS"
                    + " LEFT JOIN LIEFDAT L ON P.ABPLIEFNR=L.LSLIEFNR"
                    + " LEFT JOIN BSFARB D ON P.ABPART=D.BSFKART AND TRIM(P.ABPVAR)=D.BSFKVAR AND P.ABPFARBE=D.BSFKFARBE"
                    + " WHERE M.ABAVKAUFKRS=:ABPAUFKRS AND M.ABAVKAUFLFD=:ABPAUFLFD AND M.ABAVKAUFPOS=:ABPAUFPOS"
                    + " ORDER BY P.ABPAUFKRS,P.ABPAUFLFD,P.ABPAUFPOS";
                Command.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = sAUFKRS;
                Command.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = sAUFLFD;
                Command.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = sAUFPOS;
                DataSet dsOrder = Connect2Proxy(Command);
                if (dsOrder.Tables.Count > 0)
                {
                    DataTable dtOrder = dsOrder.Tables[0];
                    dtOrder.TableName = "RESERVEDORDER";
                    SetDefault(dtOrder);
                    Queue qualifiedCol = new Queue();
                    qualifiedCol.Enqueue("ABPEALFM");
                    qualifiedCol.Enqueue("ABPSOLLMENGE1");
                    qualifiedCol.Enqueue("ABPSOLLMENGE8");
                    DivideBy100(dtOrder, qualifiedCol);
                    Decode(dtOrder, "EXTPRODUCER", "BSFBEZ");
                    dsRst.Merge(dsOrder);
                }
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }

        /// <summary>
        /// 中文经gb2312编码后按ISO-8859-1存入数据库，取出后先按ISO-8859-1取字节，再按gb2312解码
        /// </summary>
        private void Decode(DataTable dtData, params string[] columns)
        {
            foreach (DataRow dwData in dtData.Rows)
            {
                foreach (string column in columns)
                {
                    // Each trimmed value is turned back into bytes, one per character, with
                    // characters above 255 becoming '?'. The bytes are then read as gb2312, so two
                    // stored characters can become one Chinese character. Every named column must
                    // exist.
                    byte[] btDec = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwData[column].ToString().Trim());
                    dwData[column] = Encoding.GetEncoding("gb2312").GetString(btDec);
                }
            }
        }
    }
}
