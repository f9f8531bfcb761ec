/*
 * Loads weaving order positions from an Oracle database and fills report rows with data gathered
 * from related tables: customer order details, the mills behind linked orders, yarn articles, the
 * first step's feedback date, reserved orders and beam lengths. Every query goes through the base
 * class's Connect2Proxy. Most of the query methods read the order key (ABPAUFKRS, ABPAUFLFD,
 * ABPAUFPOS) from a DataRow and write derived values back into a row. Each one catches its own
 * exceptions, logs them, and returns whatever DataSet it has merged so far. Text columns are read
 * as ISO-8859-1 bytes and decoded again as GB2312. LoadABPOS builds the list of rows, and
 * BuildABPOS then enriches one row at a time on a working copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Diagnostics;
using System.Text;
using System.Windows.Threading;
using ReflectionStudio.Core.Database;
using ReflectionStudio.Core.Events;
using System.Data.OleDb;

namespace WPFExcelReport
{
    /// <summary>
    /// Report data class for order positions. Its public methods either return the raw result
    /// tables as a DataSet or fill columns of the DataRow passed in, so that row must already have
    /// every column written here.
    /// </summary>
    public class AB45AV95Data : BaseFunction
    {
        /// <summary>
        /// Counter that BuildABPOS puts in front of the log prefix held in ABPOS. Nothing in this
        /// class changes it.
        /// </summary>
        public int ThreadCount = 0;
        
        /// <summary>
        /// UI dataset, set only by the four-argument constructor and not read anywhere in this
        /// class.
        /// </summary>
        public INTEXDataSet setUI = null;
        
        /// <summary>
        /// Log prefix of the form "ThreadCount: KRS.LFD.POS", set by BuildABPOS and used in the
        /// trace written by GetGFABRICEINFOByDI. It is instance state, so a method run outside
        /// BuildABPOS logs the prefix of the previous row.
        /// </summary>
        string ABPOS = "";
        public AB45AV95Data()
        {
        }
        public AB45AV95Data(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
            
        }
        public AB45AV95Data(OracleConnection _OracleDB, IntexReptServBLClient _proxy)
            : base(_OracleDB, _proxy, "        ")
        {
        }
        public AB45AV95Data(OracleConnection _OracleDB, IntexReptServBLClient _proxy, INTEXDataSet _setUI)
            : base(_OracleDB, _proxy, "        ")
        {
            setUI = _setUI;
            
        }

        /// <summary>
        /// Closes the Oracle connection, if there is one, when the garbage collector finalizes this
        /// object.
        /// </summary>
        ~AB45AV95Data() 
        {
            if (OracleDB != null)
            {
                OracleDB.Close();
                
            }
        }

      

        /// <summary>
        /// Selects open or finished weaving positions ('VW', client '00') whose supplier sequence
        /// step is 'SZ' and not manual. The key and article values from dwABPOS are matched as
        /// substrings, and ABPERLKZ must match exactly. Rows are sorted by producer and then by
        /// order key. Each row then gets its quantities scaled, its text decoded, its display keys
        /// built, and its feedback date from GetABFOLGE.
        /// </summary>
        public DataSet LoadABPOS(DataRow dwABPOS)
        {
            DataSet setABPOSData = new DataSet();
            DataSet setData = new DataSet();
            DataTable datatableData = null;

            try
            {
                
                // The filter values come from the criteria row's ABP* columns; LSNAME1 is read and
                // trimmed but is not used in the query.
                string ABAUFKRS = dwABPOS["ABPAUFKRS"].ToString();
                string ABAUFLFD = dwABPOS["ABPAUFLFD"].ToString();
                string ABAUFPOS = dwABPOS["ABPAUFPOS"].ToString();
                string ABART = dwABPOS["ABPART"].ToString();
                string LSNAME1 = dwABPOS["LSNAME1"].ToString().Trim();

                OracleCommand cmdSQL = OracleDB.CreateCommand();

                // Each LIKE is written as '%' || :param || '%', so the value matches anywhere
                // inside the column. JSACTDATE starts as the constant 0 so that the column exists
                // for GetABFOLGE to overwrite.
                cmdSQL.CommandText = "SELECT A.ABPAUFKRS,A.ABPAUFLFD,A.ABPAUFPOS,A.ABPART,A.ABPVAR,A.ABPFARBE, "
                 + " A.ABPAUFLFD AS VWORDERNUM,A.ABPART AS ARTICLE,A.ABPSOLLMENGE1, "
                 + " A.ABPSOLLMENGE8,A.ABPWVDAT,A.ABPLIEFDAT,"
                 + " A.ABPSTARTDAT,A.ABPERLKZ,"
                 + " A.ABPERLDAT, A.ABPLIEFNR, C.LSNAME1 AS SPRODUCER,D.BSFBEZ,0 AS JSACTDATE "
                 + " FROM ABPOS A,ABFOLGE B,LIEFDAT C,BSFARB D "
                 + " WHERE A.ABPMANDANT = B.ABFMANDANT " 
                 + " AND A.ABPAUFKRS = B.ABFAUFKRS AND A.ABPAUFLFD = B.ABFAUFLFD "
                 + " AND A.ABPAUFPOS = B.ABFAUFPOS AND B.ABFMANDANT = C.LSMANDANT "
                 + " AND B.ABFLIEFNR = C.LSLIEFNR AND A.ABPMANDANT = D.BSFMANDANT "
                 + " AND A.ABPART = D.BSFKART AND TRIM(ABPVAR) = D.BSFKVAR AND A.ABPFARBE = D.BSFKFARBE "
                 + " AND B.ABFMANUELKZ = 'N' AND TRIM(B.ABFAGANG) = 'SZ' "
                 + " AND A.ABPMANDANT = '00'AND A.ABPAUFART = 'VW' "
                 + " AND A.ABPAUFKRS LIKE '%' || :ABPAUFKRS"
                 + " || '%' AND A.ABPAUFLFD LIKE '%' || :ABPAUFLFD"
                 + " || '%' AND A.ABPAUFPOS LIKE '%' || :ABPAUFPOS"
                 + " || '%' AND A.ABPART LIKE '%' || :ABPART"
                 + " || '%'  AND A.ABPERLKZ = :ABPERLKZ  ORDER BY  SPRODUCER,ABPAUFKRS,ABPAUFLFD,ABPAUFPOS";

                cmdSQL.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = ABAUFKRS;
                cmdSQL.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = ABAUFLFD;
                cmdSQL.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = ABAUFPOS;
                cmdSQL.Parameters.Add("ABPART", OracleType.NVarChar).Value = ABART;
                cmdSQL.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                // Connect2Proxy runs the command through the base class and returns a DataSet. The
                // code below only continues when that DataSet holds at least one table.
                setData = Connect2Proxy(cmdSQL);

                if (setData.Tables.Count > 0)
                {
                    datatableData = setData.Tables[0];
                    datatableData.TableName = "ABPOS";

                    Queue quearrColumns = new Queue();
                    quearrColumns.Enqueue("ABPSOLLMENGE1");
                    quearrColumns.Enqueue("ABPSOLLMENGE8");
                    // Stored quantities are scaled down by 100 by the base helper, so a stored
                    // 125000 becomes 1250.
                    base.DivideBy100(datatableData, quearrColumns);

                    byte[] bstrcB;
                    string strvalue;
                    string columnname = "";
                    foreach (DataRow dwData in datatableData.Rows)
                    {
                        columnname = "ABPFARBE";
                        // Same round trip as in the other methods: the string's characters are
                        // turned back into bytes as Latin-1 and then decoded as GB2312, which
                        // turns Chinese text that arrived as Latin-1 characters into readable
                        // text.
                        bstrcB = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwData[columnname].ToString().Trim());
                        strvalue = Encoding.GetEncoding("gb2312").GetString(bstrcB);
                        dwData[columnname] = strvalue;

                        columnname = "SPRODUCER";
                        bstrcB = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwData[columnname].ToString().Trim());
                        strvalue = Encoding.GetEncoding("gb2312").GetString(bstrcB);
                        dwData[columnname] = strvalue;

                        columnname = "BSFBEZ";
                        bstrcB = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwData[columnname].ToString().Trim());
                        strvalue = Encoding.GetEncoding("gb2312").GetString(bstrcB);
                        dwData[columnname] = strvalue;



                        // Numeric conversion removes leading zeros, so KRS "VW", LFD "001234" and
                        // POS "010" give "VW-1234-10". A part that is not numeric throws, and the
                        // catch below then returns an empty DataSet, because the Merge is never
                        // reached.
                        dwData["VWORDERNUM"] = dwData["ABPAUFKRS"].ToString() + "-"
                            + Convert.ToInt32(dwData["ABPAUFLFD"].ToString()) + "-"
                            + Convert.ToInt16(dwData["ABPAUFPOS"].ToString());
                        // Builds the article label as article-colour-variant, each part trimmed,
                        // for example "A100-RED-01".
                        dwData["ARTICLE"] = dwData["ABPART"].ToString().Trim() + "-"
                            + dwData["ABPFARBE"].ToString().Trim() + "-"
                            + dwData["ABPVAR"].ToString().Trim();

                        // Runs one more query per row and writes JSACTDATE, and possibly
                        // ABPLIEFDAT, into this result row.
                        GetABFOLGE(dwData);
                    }
                    // The merge runs only after every row has been processed.
                    setABPOSData.Merge(setData);
                }
            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
            return setABPOSData;

        }

        /// <summary>
        /// Starts from the given order (alias D) and follows the ABAVK* reference columns of ABAUFM
        /// up three levels (D→C→B) to the customer order position in VKPOS. Positions with VKPSA
        /// 'AJ' are left out. The result is copied into dwABPOS.
        /// </summary>
        public DataSet GetVKPOS(DataRow dwABPOS)
        {
            DataSet setABPOSData = new DataSet();
            DataSet setData = new DataSet();
            DataTable datatableData = null;

            try
            {
                OracleCommand cmdSQL = OracleDB.CreateCommand();
                // STDBATCHNO joins the trimmed customer article number, description and colour
                // number with ';', for example "K1;Shirt;C7".
                cmdSQL.CommandText = " SELECT DISTINCT VKPNEUDAT,TRIM(VKPKDARTNR) ||';'|| TRIM(VKPKDBEZ) ||';'|| TRIM(VKPKDFARBNR) AS STDBATCHNO "
                + " FROM VKPOS A,ABAUFM B,ABAUFM C,ABAUFM D "
                + " WHERE A.VKPMANDANT = B.ABAMANDANT AND A.VKPSA <> 'AJ' "
                + " AND A.VKPAUFKRS = B.ABAVKAUFKRS AND A.VKPAUFLFD = B.ABAVKAUFLFD "
                + " AND A.VKPAUFPOS = B.ABAVKAUFPOS AND B.ABAMANDANT = C.ABAMANDANT "
                + " AND B.ABAAUFKRS = C.ABAVKAUFKRS AND B.ABAAUFLFD = C.ABAVKAUFLFD "
                + " AND B.ABAAUFPOS = C.ABAVKAUFPOS AND C.ABAMANDANT = D.ABAMANDANT "
                + " AND C.ABAAUFKRS = D.ABAVKAUFKRS AND C.ABAAUFLFD = D.ABAVKAUFLFD "
                + " AND C.ABAAUFPOS = D.ABAVKAUFPOS"
                + " AND D.ABAAUFKRS = :ABFAUFKRS "
                + " AND D.ABAAUFLFD = :ABFAUFLFD "
                + " AND D.ABAAUFPOS = :ABFAUFPOS ";

                cmdSQL.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();

                cmdSQL.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmdSQL.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                setData = Connect2Proxy(cmdSQL);

                if (setData.Tables.Count > 0)
                {
                    datatableData = setData.Tables[0];
                    datatableData.TableName = "ABFOLGE";

                    byte[] bstrcB;
                    string strvalue;
                    string columnname;
                    string NEUDATE = "";
                    string STDBATCHNO = "";
                    foreach (DataRow dwData in datatableData.Rows)
                    {

                        columnname = "STDBATCHNO";
                        bstrcB = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwData[columnname].ToString().Trim());
                        strvalue = Encoding.GetEncoding("gb2312").GetString(bstrcB);
                        dwData[columnname] = strvalue;
                        // When DISTINCT returns several rows, each pass overwrites these values,
                        // so the last row is the one that counts.
                        NEUDATE = dwData["VKPNEUDAT"].ToString().Trim();
                        STDBATCHNO = dwData["STDBATCHNO"].ToString().Trim();



                    }
                    // Only runs when a table came back. With zero rows, both columns are set to
                    // empty strings.
                    dwABPOS["VKPNEUDAT"] = NEUDATE;
                    dwABPOS["STDBATCHNO"] = STDBATCHNO;



                }
                setABPOSData.Merge(setData);
            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
            return setABPOSData;
        }

        /// <summary>
        /// Finds the DI or PR order positions that the given order's ABAUFM rows point to through
        /// their ABAVK* columns, together with each one's supplier name from ABFOLGE and LIEFDAT.
        /// It writes the distinct mill names to GPRODUCER, one per line, and writes the article to
        /// ARTICLE.
        /// </summary>
        private DataSet GetGFABRICEINFOByDI(DataRow dwABPOS)
        {
            DataSet setABPOSData = new DataSet();
            DataSet setData = new DataSet();
            DataTable datatableData = null;

            try
            {
                OracleCommand cmdSQL = OracleDB.CreateCommand();
                cmdSQL.CommandText = "SELECT DISTINCT ABPART,ABPVAR,ABPFARBE,P.ABPAUFKRS as WBAUFKRS, "
                    + " P.ABPAUFLFD AS WBAUFLFD,P.ABPAUFPOS AS WBAUFPOS,P.ABPSOLLMENGE1 AS GMETER, "
                    + " LSLIEFNA,LSNAME1 AS GPRODUCER "
                    + " FROM ABAUFM M,ABPOS P,LIEFDAT L,ABFOLGE F "
                    + " WHERE M.ABAMANDANT = P.ABPMANDANT AND M.ABAVKAUFKRS = P.ABPAUFKRS "
                    + " AND M.ABAVKAUFLFD = P.ABPAUFLFD AND M.ABAVKAUFPOS = P.ABPAUFPOS "
                    + " AND P.ABPMANDANT = F.ABFMANDANT AND P.ABPAUFKRS = F.ABFAUFKRS AND P.ABPAUFLFD = F.ABFAUFLFD "
                    + " AND P.ABPAUFPOS = F.ABFAUFPOS AND F.ABFMANDANT = L.LSMANDANT "
                    + " AND F.ABFLIEFNR = L.LSLIEFNR AND P.ABPAUFART in ('DI','PR') "
                    + " AND M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS";

                cmdSQL.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                cmdSQL.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmdSQL.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                setData = Connect2Proxy(cmdSQL);

                if (setData.Tables.Count > 0)
                {
                    datatableData = setData.Tables[0];
                    datatableData.TableName = "ABFOLGE";

                    byte[] bstrcB;
                    string strvalue;
                    string strvalue1 = "";
                    string strvalue2 = "";
                    string columnname;
                    double tempmeter = 0;


                    foreach (DataRow dwData in datatableData.Rows)
                    {

                        columnname = "GPRODUCER";
                        bstrcB = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwData[columnname].ToString().Trim());
                        strvalue = Encoding.GetEncoding("gb2312").GetString(bstrcB);
                        dwData[columnname] = strvalue;

                        // The list is checked with a ';' on both sides, so "Mill A" does not count
                        // as already present just because "Big Mill A" was added earlier. Empty
                        // names (just ";") are skipped. Names "A", "B", "A" give "A;B;".
                        strvalue1 = strvalue + ";";
                        if (!(";" + strvalue2).Contains(";" + strvalue1) && strvalue1 != ";") strvalue2 += strvalue1;

                        // Overwritten on each row, so the last linked position supplies the
                        // article.
                        dwABPOS["ARTICLE"] = dwData["ABPART"].ToString().Trim() + "-"
                            + dwData["ABPFARBE"].ToString().Trim() + "-"
                            + dwData["ABPVAR"].ToString().Trim();

                    }
                    // Adding the "***" sentinel lets the trailing ';' be removed in one replace:
                    // "A;B;" → "A;B;***" → "A;B", and the remaining ';' become line breaks. With
                    // no names the result is "".
                    strvalue2 += "***";
                    strvalue2 = strvalue2.Replace(";***", "");
                    strvalue2 = strvalue2.Replace("***", "");
                    strvalue2 = strvalue2.Replace(";", System.Environment.NewLine);
                    dwABPOS["GPRODUCER"] = strvalue2;
                    // The log label means "weaving mill" and is prefixed with the ABPOS value from
                    // BuildABPOS.
                    Tracer.Verbose(ABPOS+" 织造厂：", strvalue2);

                    setABPOSData.Merge(setData);


                }
            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
            return setABPOSData;

        }

        /// <summary>
        /// Calls the base reserved-order lookup with a fresh row that carries only the three key
        /// columns. From the RESERVEDORDER table it then copies the delivery date and the
        /// completion date of 'GP' orders into JSPENDDATE and JSAENDDATE.
        /// </summary>
        public override DataSet GetReservedOrder(DataRow dwABPOS, ref ArrayList listDIOrder, ref ArrayList listPROrder, string OrderNum = "")
        {

            BaseFunction baseData = new AB50AV95Data();
            baseData.proxy = this.proxy;
            baseData.OracleDB = this.OracleDB;
            DataSet resTranserData = new DataSet();
            DataSet setData = new DataSet();
            DataTable datatableData = null;

            // Cloning the table schema gives a detached row with the same columns, so the base
            // call sees only the key values and not the other contents of dwABPOS.
            DataRow dwOrderCon =dwABPOS.Table.Clone().NewRow();
            
            try
            {
                dwOrderCon["ABPAUFKRS"] = dwABPOS["ABPAUFKRS"].ToString();
                dwOrderCon["ABPAUFLFD"] = dwABPOS["ABPAUFLFD"].ToString();
                dwOrderCon["ABPAUFPOS"] = dwABPOS["ABPAUFPOS"].ToString();
               
                setData = base.GetReservedOrder(dwOrderCon, ref listDIOrder, ref listPROrder, OrderNum);
                if (setData.Tables.Count > 0)
                {
                    string ABPAUFART = "";
                    string ABPAUFKRS = "";
                    string ABPAUFLFD = "";
                    string ABPAUFPOS = "";
                    foreach (DataRow dwData in setData.Tables["RESERVEDORDER"].Rows)
                    {
                        ABPAUFART = dwData["ABPAUFART"].ToString().Trim();
                        // Every type other than 'GP' is skipped. If several GP rows exist, the
                        // last one sets both dates, and with no GP row the target columns are left
                        // unchanged.
                        if (ABPAUFART != "GP")
                        {
                            continue;
                        }
                        dwABPOS["JSPENDDATE"] = dwData["ABPLIEFDAT"];
                        dwABPOS["JSAENDDATE"] = dwData["ABPERLDAT"];
                        
                    }

                }
                resTranserData.Merge(setData);

            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
            return resTranserData;

        }


        //GAAUF
        public DataSet GetMATYARNINFO(DataRow dwUIABPOS, DataRow dwABPOS)
        {
            DataSet setABPOSData = new DataSet();
            DataSet setData = new DataSet();
            DataTable datatableData = null;
            string remark = "";
            try
            {
                OracleCommand cmdSQL = OracleDB.CreateCommand();
                cmdSQL.CommandText = "SELECT DISTINCT B.GAART FROM GAAUF B "
                     + " WHERE B.GASA = '723' AND B.GAAUFKRS = :ABPAUFKRS "
                     + " AND B.GAAUFLFD = :ABPAUFLFD "
                     + " AND B.GAAUFPOS = :ABPAUFPOS ";
                cmdSQL.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwUIABPOS["ABPAUFKRS"].ToString();
                cmdSQL.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwUIABPOS["ABPAUFLFD"].ToString();
                cmdSQL.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwUIABPOS["ABPAUFPOS"].ToString();

                setData = Connect2Proxy(cmdSQL);

                if (setData.Tables.Count > 0)
                {
                    datatableData = setData.Tables[0];
                    datatableData.TableName = "GAAUF";
                    // SetDefault is a base-class helper applied to the table before its rows are
                    // read.
                    SetDefault(datatableData);

                    foreach (DataRow dwData in datatableData.Rows)
                    {

                        // Each value is followed by ';', so "Y1" and "Y2" give "Y1;Y2;". When no
                        // rows come back, REMARK is set to "".
                        remark += dwData["GAART"].ToString().Trim() + ";";

                    }

                    dwABPOS["REMARK"] = remark;
                    setABPOSData.Merge(setData);

                }
            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
            return setABPOSData;

        }


        //ABFOLGE
        public  DataSet GetABFOLGE(DataRow dwABPOS)
        {
            DataSet setABPOSData = new DataSet();
            DataSet setData = new DataSet();
            DataTable datatableData = null;

            try
            {
                OracleCommand cmdSQL = OracleDB.CreateCommand();
                cmdSQL.CommandText = " SELECT ABFRUECKDAT FROM ABFOLGE "
                     + " WHERE ABFMANDANT='00' " 
                     + " AND  ABFAUFKRS=:ABFAUFKRS AND ABFAUFLFD=:ABFAUFLFD AND ABFAUFPOS=:ABFAUFPOS "
                     + " AND ABFAFOLGE = '010' ";

                cmdSQL.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();

                cmdSQL.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmdSQL.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

                setData = Connect2Proxy(cmdSQL);

                if (setData.Tables.Count > 0)
                {
                    datatableData = setData.Tables[0];
                    datatableData.TableName = "ABFOLGE";

                    string columnname = "";
                    string JSACTDATE = "";
                    double tempdate = 0;
                    foreach (DataRow dwData in datatableData.Rows)
                    {
                        // Every row overwrites tempdate, so with several rows the last one wins. A
                        // value that cannot be parsed as a number, including an empty one, throws
                        // to the catch below, and then nothing is written.
                        tempdate = Convert.ToDouble(dwData["ABFRUECKDAT"].ToString());
                        

                    }
                    dwABPOS["JSACTDATE"] = tempdate;

                    // A zero here means either that no step '010' row was found or that its
                    // feedback date is 0. In both cases the planned delivery date ABPLIEFDAT is
                    // also cleared to 0.
                    if (tempdate == 0)
                    {
                        dwABPOS["ABPLIEFDAT"] = 0;
                    }


                }
                setABPOSData.Merge(setData);


            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
            return setABPOSData;

        }

        //BEAMLIST
        public DataSet GetBABST(DataRow dwUIABPOS, DataRow dwABPOS)
        {
            DataSet setABPOSData = new DataSet();
            DataSet setData = new DataSet();
            DataTable datatableData = null;

            try
            {
                OracleCommand cmdSQL = OracleDB.CreateCommand();
                // DISTINCT over the beam columns removes the duplicates that the BABEW join would
                // otherwise create, so each beam is counted once, provided its listed values
                // differ from every other beam's.
                cmdSQL.CommandText = "SELECT DISTINCT BMBEM,BMSOLLLG, BMSOLLVLG,BMBAUMKRS,BMBAUMLFD FROM BABST M,BABEW W "
                    + " WHERE BMAUFKRS=BBAUFKRS AND BMAUFLFD=BBAUFLFD AND BMAUFPOS=BBAUFPOS "
                    + " AND BMAUFKRS=:BMAUFKRS AND BMAUFLFD=:BMAUFLFD AND BMAUFPOS=:BMAUFPOS";
                cmdSQL.Parameters.Add("BMAUFKRS", OracleType.NVarChar).Value = dwUIABPOS["ABPAUFKRS"].ToString();
                cmdSQL.Parameters.Add("BMAUFLFD", OracleType.NVarChar).Value = dwUIABPOS["ABPAUFLFD"].ToString();
                cmdSQL.Parameters.Add("BMAUFPOS", OracleType.NVarChar).Value = dwUIABPOS["ABPAUFPOS"].ToString();

                setData = Connect2Proxy(cmdSQL);

                if (setData.Tables.Count > 0)
                {
                    datatableData = setData.Tables[0];
                    datatableData.TableName = "BABST";

                    Queue quearrColumns = new Queue();
                    quearrColumns.Enqueue("BMSOLLLG");
                    quearrColumns.Enqueue("BMSOLLVLG");
                    // Beam lengths are stored ten times too large and are scaled down by the base
                    // helper before they are summed.
                    base.DivideBy10(datatableData, quearrColumns);


                    byte[] bstrcB;
                    string strvalue;
                    string BMBEM = "";
                    string BMSOLLLG = "";
                    double BEAMALENGTH = 0;
                    int BEAMALENGTHNO = 0;
                    foreach (DataRow dwData in datatableData.Rows)
                    {

                        bstrcB = Encoding.GetEncoding("ISO-8859-1").GetBytes(dwData["BMBEM"].ToString().Trim());
                        strvalue = Encoding.GetEncoding("gb2312").GetString(bstrcB);
                        dwData["BMBEM"] = strvalue;
                        // The remark of the last beam is the one left in dwABPOS.
                        dwABPOS["BMBEM"] = dwData["BMBEM"];
                        BEAMALENGTH += Convert.ToDouble(dwData["BMSOLLVLG"].ToString());
                        BEAMALENGTHNO++;

                    }

                    //织机头差 VWBEAMDIFFRENT
                    double tempqty = Convert.ToDouble(dwABPOS["ABPSOLLMENGE1"].ToString());
                    // Only the presence of VWBEAMDIFF is checked, and VWBEAMDIFPEC is assumed to
                    // exist with it. For example, quantity 1000 and beams totalling 980 give a
                    // difference of 20 and a percentage of 2.00. A quantity of 0 gives a
                    // percentage of 0, which avoids a division by zero.
                    if (dwABPOS.Table.Columns.Contains("VWBEAMDIFF"))
                    {
                        dwABPOS["VWBEAMDIFF"] = Math.Round(tempqty - BEAMALENGTH, 1);
                        dwABPOS["VWBEAMDIFPEC"] = tempqty == 0 ? 0 : Math.Round(100 * (tempqty - BEAMALENGTH) / tempqty, 2);
                    }

                    // Written outside the column check, so BEAMALENG and ABEAMNO must exist. With
                    // no beams they are 0 and 0.
                    dwABPOS["BEAMALENG"] = BEAMALENGTH;
                    dwABPOS["ABEAMNO"] = BEAMALENGTHNO;


                }
                setABPOSData.Merge(setData);
            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
            return setABPOSData;

        }
        
        /// <summary>
        /// Enriches one row: copies it into a detached row of the same schema, runs the
        /// customer-order, mill and yarn lookups on that copy, and always copies the values back
        /// and reports progress, even after a failure.
        /// </summary>
        public override void BuildABPOS(DataRow dwABPOS)
        {
            DataRow dwTempABPOS=dwABPOS.Table.Clone().NewRow();
            try
            {
                // Working on a copy means each lookup fills the temporary row. The original only
                // receives the values in the finally block, all at once.
                dwTempABPOS.ItemArray = dwABPOS.ItemArray;
                ABPOS = dwTempABPOS["ABPAUFKRS"].ToString() + "." + dwTempABPOS["ABPAUFLFD"].ToString() + "." + dwTempABPOS["ABPAUFPOS"].ToString();
                ABPOS = ThreadCount.ToString() + ": " + ABPOS;
                string strMsg = "";
                string strOverall = "";
                string strSCVerify = "";

                // The order of these calls does not matter for the data, because each one writes
                // different columns. GetGFABRICEINFOByDI does need the ABPOS prefix set just
                // above.
                GetVKPOS(dwTempABPOS);


                GetGFABRICEINFOByDI(dwTempABPOS);
               
                GetMATYARNINFO(dwTempABPOS,dwTempABPOS);

               
            }
            catch (Exception ee)
            {
                Tracer.Error(ee.StackTrace, ee);
            }
            finally
            {
                try
                {

                    // Runs in finally, so whatever the lookups managed to fill before an exception
                    // still reaches the original row.
                    dwABPOS.ItemArray = dwTempABPOS.ItemArray;

                    // The status text means "query progress … finished" and contains the base
                    // ThreadID. The <-FinishedJobs->/<-TotalJobs-> markers are sent as literal
                    // text.
                    string strStatus = "查询进展:[" + ThreadID.ToString()
                        + "] 完成<-FinishedJobs->/<-TotalJobs->";
                    EventDispatcher.Instance.RaiseStatus(strStatus, StatusEventType.General);
                }
                catch (Exception ee)
                {
                    Tracer.Error(ee.StackTrace, ee);
                }
            }
        }


    }
   
}
