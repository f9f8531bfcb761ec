/*
 * Loads order-position rows for a report and enriches them with linked data from Oracle. The
 * GetABPOS variants return a table of positions with scaled quantities and greige receipt totals.
 * Most per-row lookups take one DataRow, fetch related data and write derived fields back into
 * that row. Text columns that arrive as single-byte characters are re-decoded as GB2312.
 * Multi-valued results are folded into ';'-joined strings and then put one per line. BuildABPOS
 * runs GetABFOLGE and GetGWBORDER on a copy of a row, adds a wastage percentage and copies the
 * result back; apart from GetVKPOS, the methods log their exceptions and return whatever DataSet
 * they hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.OracleClient;
using System.Data;
using ReflectionStudio.Core.Events;
using ReflectionStudio.Core.Database;

namespace WPFExcelReport
{
    public class AB05AV95Data : BaseFunction
    {
        public int ThreadCount = 0;
        /// <summary>
        /// Holds WVFactory objects; GetReservedOrder appends one for each DI order key it has not
        /// yet put into its GWBORDER string during that call.
        /// </summary>
        public System.Collections.ArrayList listWVOrder = new System.Collections.ArrayList();
        public AB05AV95Data()
        {
        }
        public AB05AV95Data(OracleConnection _OracleDB, IntexReptServBLClient _proxy)
            : base(_OracleDB, _proxy, "        ")
        {

        }

        //构造函数
        public AB05AV95Data(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
        }

        /// <summary>
        /// Runs one grouped query for positions of type VA, VF or AM, joined to their greige
        /// movements and batch records, and returns the result as table ABPOS. The filter values
        /// come from dwABPOS: ABPERLKZ, a GISSUEDATE to FGETDATE booking window, and substring
        /// matches on supplier number (taken from LSNAME1) and article.
        /// </summary>
        public DataSet GetABPOS(DataRow dwABPOS)
        {
            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;

            string ABPAUFKRS = "";
            string ABPAUFLFD = "";
            string ABPAUFPOS = "";
            string ABPART = "";
            string LSNAME1 = "";
            // Key fields are read only when a row is given; only ABPART and LSNAME1 are used by
            // the query below, in its LIKE filters.
            if (dwABPOS != null)
            {
                ABPAUFKRS = dwABPOS["ABPAUFKRS"].ToString().Trim();
                ABPAUFLFD = dwABPOS["ABPAUFLFD"].ToString().Trim();
                ABPAUFPOS = dwABPOS["ABPAUFPOS"].ToString().Trim();
                ABPART = dwABPOS["ABPART"].ToString().Trim();
                LSNAME1 = dwABPOS["LSNAME1"].ToString().Trim();
            }
            try
            {
                OracleCommand cmd = OracleDB.CreateCommand();
                // Groups per position and batch: GISSUEDATE is the earliest value date, GMETER the
                // summed meters and GPCNUM the count of joined rows, all cast to strings. FMETER
                // and WEFTYARNSTATUS are returned as constants, so the result table already has
                // those columns.
                cmd.CommandText = @"SELECT P.ABPAUFKRS, P.ABPAUFLFD,P.ABPAUFPOS,trim(P.ABPART)||'-'||trim(P.ABPFARBE)||'-'||P.ABPVAR AS ARTICLE,P.ABPART,P.ABPVAR,P.ABPFARBE,P.ABPBESCHICH,P.ABPRESMGE,P.ABPSOLLMENGE1,P.ABPRESSTK,P.ABPZUGSTK,P.ABPLIEFDAT,P.ABPERLKZ,P.ABPERLDAT,
                            B.WBBDPART AS SIZEBATCHNO,CAST(MIN(W.WBEWWERTDAT) AS VARCHAR(10)) AS GISSUEDATE,  CAST(0+SUM(W.WBEWMTR) AS VARCHAR(20)) AS GMETER,CAST(COUNT(*) AS VARCHAR(20)) AS GPCNUM, '0' AS FMETER,'' AS WEFTYARNSTATUS
                            FROM ABPOS P LEFT JOIN WBBEW W ON W.WBEWMANDANT = P.ABPMANDANT
                            AND W.WBEWAUFKRS=P.ABPAUFKRS AND W.WBEWAUFLFD=P.ABPAUFLFD AND W.WBEWAUFPOS=P.ABPAUFPOS
                            AND  W.WBEWWAKZ='R' AND W.WBEWBS='21' AND W.WBEWAFOLGE='010' AND W.WBEWFC='AV10'
                            LEFT JOIN WBBST B ON W.WBEWMANDANT = B.WBBMANDANT AND W.WBEWRWKRS = B.WBBRWKRS  AND W.WBEWRWLFD = B.WBBRWLFD AND W.WBEWPOS = B.WBBPOS
                            WHERE P.ABPMANDANT='00'
                            AND P.ABPERLKZ=:ABPERLKZ
                            AND W.WBEWBUCHDAT>=:GISSUEDATE AND W.WBEWBUCHDAT<=:FGETDATE
                            AND P.ABPLIEFNR LIKE '%' || :ABPLIEFNR || '%'
                            AND P.ABPART LIKE '%' || :ABPART || '%'
                            AND (P.ABPAUFART= 'VA' OR P.ABPAUFART='VF' OR P.ABPAUFART='AM')
                            GROUP BY P.ABPAUFKRS, P.ABPAUFLFD,P.ABPAUFPOS,P.ABPART,P.ABPVAR,P.ABPFARBE,P.ABPBESCHICH,P.ABPRESMGE,P.ABPSOLLMENGE1,P.ABPRESSTK,P.ABPZUGSTK,P.ABPLIEFDAT,P.ABPERLKZ,P.ABPERLDAT, B.WBBDPART";
                // These parameters index dwABPOS directly, so the row must carry ABPERLKZ,
                // GISSUEDATE and FGETDATE; the dates are bound as strings and compared with
                // WBEWBUCHDAT in the database.
                cmd.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                cmd.Parameters.Add("GISSUEDATE", OracleType.NVarChar).Value = dwABPOS["GISSUEDATE"].ToString();
                cmd.Parameters.Add("FGETDATE", OracleType.NVarChar).Value = dwABPOS["FGETDATE"].ToString();
                cmd.Parameters.Add("ABPLIEFNR", OracleType.NVarChar).Value = LSNAME1;
                cmd.Parameters.Add("ABPART", OracleType.NVarChar).Value = ABPART;
                // Connect2Proxy executes the command and returns its result; a result without
                // tables skips all post-processing, and an empty DataSet is returned.
                dsABPOS = Connect2Proxy(cmd);
                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABPOS";
                    Queue queue = new Queue();
                    queue.Enqueue("ABPSOLLMENGE1");
                    queue.Enqueue("ABPRESMGE");
                    // Quantity columns are passed by name to DivideBy100, and GMETER to
                    // DivideBy1000, before the rows are touched, so the empty-GMETER check below
                    // runs on the scaled table.
                    DivideBy100(dtABPOS, queue);
                    Queue queue2 = new Queue();
                    queue2.Enqueue("GMETER");
                    DivideBy1000(dtABPOS, queue2);
                    foreach (DataRow drABPOS in dtABPOS.Rows)
                    {
                        // Gets the characters' ISO-8859-1 bytes back and decodes them as GB2312.
                        // Each Latin-1 character maps to exactly one byte, so no byte is lost
                        // before the GB2312 decode.
                        byte[] sb_zh = Encoding.GetEncoding("ISO-8859-1").GetBytes(drABPOS["ABPFARBE"].ToString().Trim());
                        string afterconver = Encoding.GetEncoding("gb2312").GetString(sb_zh);
                        drABPOS["ABPFARBE"] = afterconver;
                        sb_zh = Encoding.GetEncoding("ISO-8859-1").GetBytes(drABPOS["ABPBESCHICH"].ToString().Trim());
                        afterconver = Encoding.GetEncoding("gb2312").GetString(sb_zh);
                        drABPOS["ABPBESCHICH"] = afterconver;
                        // A position with no summed meters gets 0, so Convert.ToDecimal on GMETER,
                        // as in BuildABPOS, does not meet an empty string.
                        if (drABPOS["GMETER"].ToString().Trim() == "")
                        {
                            drABPOS["GMETER"] = 0;
                        }
                    }
                    // Only reached when a table came back; otherwise dReturn stays empty.
                    dReturn.Merge(dsABPOS);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged. The caller gets the DataSet as it stood and cannot tell
                // a failure from a query that found no rows.
                Tracer.Error(ex.StackTrace, ex);
            }
            return dReturn;
        }

        /// <summary>
        /// Returns table ABPOS, read from ICC_AB05AV95 after the stored procedure hl_getab05av95 is
        /// called. The key, article and supplier values taken from dwABPOS are passed to neither
        /// command.
        /// </summary>
        public DataSet GetABPOSBYABPLFD(DataRow dwABPOS)
        {
            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;

            string ABPAUFKRS = "";
            string ABPAUFLFD = "";
            string ABPAUFPOS = "";
            string ABPART = "";
            string LSNAME1 = "";
            if (dwABPOS != null)
            {
                ABPAUFKRS = dwABPOS["ABPAUFKRS"].ToString().Trim();
                ABPAUFLFD = dwABPOS["ABPAUFLFD"].ToString().Trim();
                ABPAUFPOS = dwABPOS["ABPAUFPOS"].ToString().Trim();
                ABPART = dwABPOS["ABPART"].ToString().Trim();
                LSNAME1 = dwABPOS["LSNAME1"].ToString().Trim();
            }
            try
            {
                OracleCommand cmd = OracleDB.CreateCommand();
                // The same command object is used twice. It runs first as a stored-procedure call
                // whose result is discarded, then is switched back to text for the read, so the
                // procedure call returns before the SELECT is sent.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "hl_getab05av95";
                Connect2Proxy(cmd);

                cmd.CommandText = @"SELECT * FROM ICC_AB05AV95";
                cmd.CommandType = CommandType.Text;
                dsABPOS = Connect2Proxy(cmd);
                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABPOS";
                    // Same scaling and GB2312 re-decoding as in GetABPOS, but GMETER is left as it
                    // comes back, so empty values are not replaced with 0 here.
                    Queue queue = new Queue();
                    queue.Enqueue("ABPSOLLMENGE1");
                    queue.Enqueue("ABPRESMGE");
                    DivideBy100(dtABPOS, queue);
                    Queue queue2 = new Queue();
                    queue2.Enqueue("GMETER");
                    DivideBy1000(dtABPOS, queue2);
                    foreach (DataRow drABPOS in dtABPOS.Rows)
                    {
                        byte[] sb_zh = Encoding.GetEncoding("ISO-8859-1").GetBytes(drABPOS["ABPFARBE"].ToString().Trim());
                        string afterconver = Encoding.GetEncoding("gb2312").GetString(sb_zh);
                        drABPOS["ABPFARBE"] = afterconver;
                        sb_zh = Encoding.GetEncoding("ISO-8859-1").GetBytes(drABPOS["ABPBESCHICH"].ToString().Trim());
                        afterconver = Encoding.GetEncoding("gb2312").GetString(sb_zh);
                        drABPOS["ABPBESCHICH"] = afterconver;
                    }
                    dReturn.Merge(dsABPOS);
                }
                
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dReturn;
        }


        /// <summary>
        /// Like GetABPOSBYABPLFD, but it uses schema-qualified procedure and table names and also
        /// merges the result into the caller's typed INTEXDataSet, which is passed by ref.
        /// </summary>
        public DataSet GetABPOSBYLOT(ref INTEXDataSet setData, DataRow dwABPOS)
        {
            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;

            string ABPAUFKRS = "";
            string ABPAUFLFD = "";
            string ABPAUFPOS = "";
            string ABPART = "";
            string LSNAME1 = "";
            if (dwABPOS != null)
            {
                ABPAUFKRS = dwABPOS["ABPAUFKRS"].ToString().Trim();
                ABPAUFLFD = dwABPOS["ABPAUFLFD"].ToString().Trim();
                ABPAUFPOS = dwABPOS["ABPAUFPOS"].ToString().Trim();
                ABPART = dwABPOS["ABPART"].ToString().Trim();
                LSNAME1 = dwABPOS["LSNAME1"].ToString().Trim();
            }
            try
            {
                OracleCommand cmd = OracleDB.CreateCommand();
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "INTEX.HL_GETAB05AV95()";
                    Connect2Proxy(cmd);
                }
                // A fresh command is created for the SELECT instead of reusing the procedure
                // command.
                cmd = OracleDB.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"
                            SELECT *
                            FROM INTEX.ICC_AB05AV95";
                OracleDataAdapter da = new OracleDataAdapter(cmd);
                dsABPOS = Connect2Proxy(cmd);
                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABPOS";
                    Queue queue = new Queue();
                    queue.Enqueue("ABPSOLLMENGE1");
                    queue.Enqueue("ABPRESMGE");
                    DivideBy100(dtABPOS, queue);
                    Queue queue2 = new Queue();
                    queue2.Enqueue("GMETER");
                    DivideBy1000(dtABPOS, queue2);
                    // The merge happens before the loop. The loop walks every row of
                    // setData.ABPOS, not only the rows this call returned.
                    setData.Merge(dtABPOS);
                    // i starts at 1 and is incremented before each message is built, so the first
                    // row is reported as [2] and the last as one more than the row count.
                    int i = 1;
                    foreach (DataRow drABPOS in setData.ABPOS.Rows)
                    {
                        // Only ABPBESCHICH is re-decoded here; ABPFARBE is not passed through the
                        // GB2312 step in this method.
                        byte[] sb_zh = Encoding.GetEncoding("ISO-8859-1").GetBytes(drABPOS["ABPBESCHICH"].ToString().Trim());
                        string afterconver = Encoding.GetEncoding("gb2312").GetString(sb_zh);
                        drABPOS["ABPBESCHICH"] = afterconver;
                        if (drABPOS["GMETER"].ToString().Trim() == "")
                            drABPOS["GMETER"] = 0;
                        i++;
                        string percent = "查询结束:[" + i.ToString() + "] :" + drABPOS["ABPLOT"].ToString();
                        // One status event is raised per row with the running count and the row's
                        // ABPLOT value, so ABPLOT must be a column of setData.ABPOS.
                        EventDispatcher.Instance.RaiseStatus(percent, StatusEventType.Undefine);
                    }
                    dReturn.Merge(dsABPOS);

                }
                
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dReturn;
        }

        /// <summary>
        /// Calls the base lookup, then copies sales-order fields into dwABPOS from each ABAUFM row
        /// whose ABAVKAUFTYP is K. If several rows match, the last one's values remain. Without an
        /// ABAUFM table the row is left unchanged and the base result is passed through.
        /// </summary>
        public override DataSet GetVKPOS(DataRow dwABPOS)
        {
            DataSet dsVKPOS = base.GetVKPOS(dwABPOS);

            string ABAVKAUFTYP = "";
            if (dsVKPOS.Tables.Contains("ABAUFM"))
            {
                foreach (DataRow drVK in dsVKPOS.Tables["ABAUFM"].Rows)
                {
                    ABAVKAUFTYP = drVK["ABAVKAUFTYP"].ToString().Trim();
                    if (ABAVKAUFTYP == "K")
                    {
                        // These assignments need dwABPOS to have the VKP*, KDKUNDNA, ABARESQTY,
                        // STDBATCHNO and VKPWUTERM columns. This method has no catch, so any error
                        // here reaches the caller.
                        dwABPOS["VKPAUFKRS"] = drVK["ABAVKAUFKRS"];
                        dwABPOS["VKPAUFLFD"] = drVK["ABAVKAUFLFD"];
                        dwABPOS["VKPAUFPOS"] = drVK["ABAVKAUFPOS"];
                        dwABPOS["KDKUNDNA"] = drVK["KDKUNDNA"];
                        dwABPOS["ABARESQTY"] = drVK["ABARESQTY"];
                        dwABPOS["STDBATCHNO"] = drVK["STDBATCHNO"];
                        dwABPOS["VKPWUTERM"] = drVK["VKPWUTERM"];
                        Tracer.Verbose(" 留位到客单", dwABPOS["VKPAUFKRS"].ToString() + "." + dwABPOS["VKPAUFLFD"].ToString() + "." + dwABPOS["VKPAUFPOS"].ToString());
                    }
                }
            }
            return dsVKPOS;
        }

        /// <summary>
        /// Finds DI and PR positions whose ABAUFM entry points to the order key in dwABPOS, along
        /// with the suppliers on their ABFOLGE steps. It returns them as table RESERVEDORDER and
        /// writes the distinct supplier names, one per line, to dwABPOS["GPRODUCER"].
        /// </summary>
        public DataSet GetGWBORDER(DataRow dwABPOS)
        {
            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;

            try
            {
                // This query is filled through its own OracleDataAdapter on OracleDB rather than
                // through Connect2Proxy, so the connection is opened first when it is closed.
                if (OracleDB.State == ConnectionState.Closed)
                    OracleDB.Open();
                OracleCommand cmd = OracleDB.CreateCommand();
                cmd.CommandText = @"SELECT DISTINCT P.ABPAUFKRS as WBAUFKRS,P.ABPLIEFDAT AS GRPENDDATE,P.ABPLIEFDAT AS GRPSTARTDATE,P.ABPAUFLFD AS WBAUFLFD,P.ABPAUFPOS AS WBAUFPOS, LSNAME1
                            FROM ABPOS P, ABAUFM M,ABFOLGE F,LIEFDAT L
                            WHERE P.ABPAUFKRS=M.ABAAUFKRS  
                            AND P.ABPAUFLFD=M.ABAAUFLFD  
                            AND P.ABPAUFPOS=M.ABAAUFPOS  
                            AND P.ABPAUFKRS=F.ABFAUFKRS 
                            AND P.ABPAUFLFD=F.ABFAUFLFD  
                            AND P.ABPAUFPOS=F.ABFAUFPOS
                            AND  F.ABFLIEFNR=L.LSLIEFNR
                            AND  P.ABPAUFART in ('DI','PR')
                            AND ABAVKAUFKRS=:ABAVKAUFKRS
                            AND ABAVKAUFLFD=:ABAVKAUFLFD
                            AND ABAVKAUFPOS=:ABAVKAUFPOS";
                // The position's own key is bound to the ABAVKAUF* columns, so the rows found are
                // those whose ABAUFM reference matches this position.
                cmd.Parameters.Add("ABAVKAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                cmd.Parameters.Add("ABAVKAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmd.Parameters.Add("ABAVKAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                OracleDataAdapter da = new OracleDataAdapter(cmd);
                da.Fill(dsABPOS);
                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "RESERVEDORDER";
                    string gwbproducers = "";
                    string strProducer = "";
                    foreach (DataRow drABPOS in dtABPOS.Rows)
                    {
                        byte[] sb_zh = Encoding.GetEncoding("ISO-8859-1").GetBytes(drABPOS["LSNAME1"].ToString().Trim());
                        string afterconver = Encoding.GetEncoding("gb2312").GetString(sb_zh);
                        drABPOS["LSNAME1"] = afterconver;
                        strProducer = afterconver + ";";
                        // Wrapping both sides with ';' makes the test match whole entries only.
                        // Example: names A, B, A build 'A;B;', and the second A is skipped.
                        if (!(";" + gwbproducers).Contains(";" + strProducer))
                        {
                            gwbproducers = gwbproducers + strProducer;
                        }
                    }
                    // Trailing separator removal: 'A;B;' becomes 'A;B;***', then 'A;B', then A and
                    // B on separate lines. With no rows the string goes from '' to '***' and back
                    // to '', so GPRODUCER is set empty.
                    gwbproducers += "***";
                    gwbproducers = gwbproducers.Replace(";***", "");
                    gwbproducers = gwbproducers.Replace("***", "");
                    gwbproducers = gwbproducers.Replace(";", System.Environment.NewLine);
                    dwABPOS["GPRODUCER"] = gwbproducers;
                    Tracer.Verbose(" 织造厂", gwbproducers);
                }
                // Merged even when no table came back, so the caller always gets a DataSet,
                // possibly empty.
                dReturn.Merge(dsABPOS);
                
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dReturn;
        }
        /// <summary>
        /// Lists VW positions linked through ABAUFM to the order key in dwABPOS, as table ABFOLGE
        /// with SB-prefixed key columns. Unlike the neighbouring lookups, it writes nothing back to
        /// dwABPOS.
        /// </summary>
        public DataSet GetSBATCHNO(DataRow dwABPOS)
        {
            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;

            try
            {
                OracleCommand cmd = OracleDB.CreateCommand();
                cmd.CommandText = @"SELECT DISTINCT P.ABPAUFKRS as SBAUFKRS,P.ABPAUFLFD AS SBAUFLFD,P.ABPAUFPOS AS SBAUFPOS
                            FROM ABPOS P, ABAUFM M 
                            WHERE P.ABPAUFKRS=M.ABAAUFKRS  
                            AND P.ABPAUFLFD=M.ABAAUFLFD  
                            AND P.ABPAUFPOS=M.ABAAUFPOS  
                            AND  P.ABPAUFART in ('VW')
                            AND M.ABAVKAUFKRS=:ABAVKAUFKRS
                            AND M.ABAVKAUFLFD=:ABAVKAUFLFD
                            AND M.ABAVKAUFPOS=:ABAVKAUFPOS";
                cmd.Parameters.Add("ABAVKAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                cmd.Parameters.Add("ABAVKAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmd.Parameters.Add("ABAVKAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                dsABPOS = Connect2Proxy(cmd);
                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABFOLGE";
                    foreach (DataRow drABPOS in dtABPOS.Rows)
                    {
                        // Only the SBAUFKRS key column goes through the GB2312 re-decoding.
                        byte[] sb_zh = Encoding.GetEncoding("ISO-8859-1").GetBytes(drABPOS["SBAUFKRS"].ToString().Trim());
                        string afterconver = Encoding.GetEncoding("gb2312").GetString(sb_zh);
                        drABPOS["SBAUFKRS"] = afterconver;
                    }
                }
                dReturn.Merge(dsABPOS);
                
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dReturn;
        }

        /// <summary>
        /// Sums the greige movements of one position per size batch and writes them back into
        /// dwABPOS: the batch names one per line, an issue date, the total meters and the piece
        /// count.
        /// </summary>
        public DataSet GetGREIGEINFO(DataRow dwABPOS)
        {
            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;

            try
            {
                if (OracleDB.State == ConnectionState.Closed)
                    OracleDB.Open();
                OracleCommand cmd = OracleDB.CreateCommand();
                // Grouped by position and WBBDPART with the position fixed by the parameters, so
                // the query gives one row per batch: earliest value date, summed meters and
                // movement count.
                cmd.CommandText = @"SELECT B.WBBDPART AS SIZEBATCHNO,MIN(W.WBEWWERTDAT) AS GISSUEDATE,  0+SUM(W.WBEWMTR) AS GMETER,COUNT(*) AS GPCNUM
                            FROM WBBEW W, WBBST B 
                            WHERE W.WBEWMANDANT = B.WBBMANDANT 
                            AND W.WBEWRWKRS = B.WBBRWKRS  
                            AND W.WBEWRWLFD = B.WBBRWLFD 
                            AND W.WBEWPOS = B.WBBPOS
                            AND W.WBEWMANDANT='00' 
                            AND W.WBEWWAKZ='R'
                            AND W.WBEWBS='21'
                            AND W.WBEWAFOLGE='010' 
                            AND W.WBEWFC='AV10' 
                            AND W.WBEWAUFKRS=:ABPAUFKRS 
                            AND W.WBEWAUFLFD=:ABPAUFLFD 
                            AND W.WBEWAUFPOS=:ABPAUFPOS
                            GROUP BY W.WBEWAUFKRS,W.WBEWAUFLFD,W.WBEWAUFPOS,B.WBBDPART";
                cmd.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                cmd.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmd.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                OracleDataAdapter da = new OracleDataAdapter(cmd);
                da.Fill(dsABPOS);
                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "WBBEW";
                    Queue queue2 = new Queue();
                    queue2.Enqueue("GMETER");
                    // GMETER is scaled before the totals below are summed, so iGMETER is in the
                    // scaled unit.
                    DivideBy1000(dtABPOS, queue2);
                    foreach (DataRow drABPOS in dtABPOS.Rows)
                    {
                        byte[] sb_zh = Encoding.GetEncoding("ISO-8859-1").GetBytes(drABPOS["SIZEBATCHNO"].ToString().Trim());
                        string afterconver = Encoding.GetEncoding("gb2312").GetString(sb_zh);
                        drABPOS["SIZEBATCHNO"] = afterconver;
                    }
                }
                string tempGISSUEDATE = "";
                string GISSUEDATE;
                decimal GMETER;
                decimal iGMETER = 0;
                decimal GPCNUM;
                decimal iGPCNUM = 0;
                string tempBDPart = "";
                string SIZEBATCHNO = "";


                // When no table came back, the row keeps its earlier GISSUEDATE, GMETER, GPCNUM
                // and SIZEBATCHNO. A table with no rows writes an empty date, an empty batch list
                // and 0 for meters and pieces.
                if (dsABPOS.Tables.Contains("WBBEW"))
                {
                    foreach (DataRow drABPOS in dsABPOS.Tables["WBBEW"].Rows)
                    {
                        tempBDPart = drABPOS["SIZEBATCHNO"].ToString().Trim();
                        GISSUEDATE = drABPOS["GISSUEDATE"].ToString().Trim();
                        GMETER = Convert.ToDecimal(drABPOS["GMETER"].ToString().Trim());
                        GPCNUM = Convert.ToDecimal(drABPOS["GPCNUM"].ToString().Trim());
                        // A batch name is listed once and empty names are skipped; tempGISSUEDATE
                        // takes the date of the batch listed last. Meters and pieces are summed
                        // for every row. Example: rows (B1, 10, 2), (B2, 5, 1) and ('', 4, 1) give
                        // B1 and B2, GMETER 19, GPCNUM 4 and B2's date.
                        if (!(";" + SIZEBATCHNO).Contains(";" + tempBDPart + ";") && tempBDPart != "")
                        {
                            SIZEBATCHNO = SIZEBATCHNO + tempBDPart + ";";
                            tempGISSUEDATE = GISSUEDATE;
                        }
                        iGMETER = iGMETER + GMETER;
                        iGPCNUM = iGPCNUM + GPCNUM;
                    }
                    SIZEBATCHNO += "***";
                    SIZEBATCHNO = SIZEBATCHNO.Replace(";***", "");
                    SIZEBATCHNO = SIZEBATCHNO.Replace("***", "");
                    SIZEBATCHNO = SIZEBATCHNO.Replace(";", System.Environment.NewLine);
                    dwABPOS["GISSUEDATE"] = tempGISSUEDATE;
                    dwABPOS["GMETER"] = iGMETER;
                    dwABPOS["GPCNUM"] = iGPCNUM;
                    dwABPOS["SIZEBATCHNO"] = SIZEBATCHNO;
                }
                // Reads the fields back from dwABPOS, so the row must have these columns even when
                // no totals were written.
                Tracer.Verbose(" 送货信息", dwABPOS["GISSUEDATE"].ToString() + ":" + dwABPOS["GMETER"].ToString() + "(" + dwABPOS["GPCNUM"].ToString() + ")");
                dReturn.Merge(dsABPOS);
                
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dReturn;
        }
        /// <summary>
        /// Looks up finished-fabric receipts for the position and the piece number WBBTP in
        /// dwABPOS. It writes the receipt date, meters, piece count and day difference FNGRDIFF
        /// into the row.
        /// </summary>
        public DataSet GetFFABRICINFO(DataRow dwABPOS)
        {
            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;
            // An empty GMETER counts as 0. A non-numeric value makes Convert.ToDecimal throw
            // before the try block, and the error reaches the caller.
            string tempGMETER = dwABPOS["GMETER"].ToString().Trim();
            if (tempGMETER == "")
            {
                tempGMETER = "0";
            }
            decimal tempGMETERs = Convert.ToDecimal(tempGMETER);
            if (tempGMETERs == 0)
            {
                //说明没有坯布，也不用求整理收货后相关信息了
                return dReturn;
            }
            try
            {
                OracleCommand cmd = OracleDB.CreateCommand();
                // Movements A are paired with movements B by WBEWBELEG, and meters are scaled by
                // 0.001 in SQL. B.WBEWTP is fixed by the parameter and is the only GROUP BY
                // column, so at most one row comes back.
                cmd.CommandText = @"SELECT B.WBEWTP,  MIN(A.WBEWWERTDAT) AS WBEWWERTDAT,SUM(A.WBEWMTR*0.001) AS WBEWMTR,COUNT(A.WBEWSTKNR) AS GPCNUM
                            FROM WBBEW A JOIN WBBEW B ON A.WBEWBELEG=B.WBEWBELEG
                            WHERE  A.WBEWMANDANT='00' 
                            AND A.WBEWAUFKRS=:WBEWAUFKRS 
                            AND A.WBEWAUFLFD=:WBEWAUFLFD 
                            AND A.WBEWAUFPOS=:WBEWAUFPOS 
                            AND A.WBEWBS='13' 
                            AND A.WBEWWAKZ='F' 
                            AND B.WBEWWAKZ='R'
                            AND B.WBEWLFDNR=2
                            AND B.WBEWTP=:WBEWTP
                            GROUP BY B.WBEWTP";
                cmd.Parameters.Add("WBEWAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                cmd.Parameters.Add("WBEWAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmd.Parameters.Add("WBEWAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                cmd.Parameters.Add("WBEWTP", OracleType.NVarChar).Value = dwABPOS["WBBTP"].ToString();
                dsABPOS = Connect2Proxy(cmd);
                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "WBBEW";
                    foreach (DataRow drABPOS in dsABPOS.Tables["WBBEW"].Rows)
                    {
                        // FNGRDIFF is the whole-day difference between the receipt date and
                        // ABPLIEFDAT as parsed by GetDate. A receipt 12 days after ABPLIEFDAT
                        // gives 12, and an earlier receipt gives a negative value.
                        dwABPOS["FGETDATE"] = drABPOS["WBEWWERTDAT"];
                        dwABPOS["FMETER"] = drABPOS["WBEWMTR"];
                        dwABPOS["FPCNUM"] = drABPOS["GPCNUM"];
                        dwABPOS["FNGRDIFF"] = GetDate(dwABPOS["FGETDATE"].ToString()).Subtract(GetDate(dwABPOS["ABPLIEFDAT"].ToString())).Days;
                    }
                    // Logged whenever a table came back; with zero rows it shows the row's
                    // existing values.
                    Tracer.Verbose("收货信息", dwABPOS["FGETDATE"].ToString() + ":" + dwABPOS["FMETER"].ToString() + "(" + dwABPOS["FPCNUM"].ToString() + ")");
                }
                dReturn.Merge(dsABPOS);
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dReturn;
        }

        /// <summary>
        /// Collects the distinct suppliers on the position's ABFOLGE steps and writes their
        /// GB2312-decoded names, one per line, to dwABPOS["FPRODUCER"]. The table is returned as
        /// ABFOLGE.
        /// </summary>
        public DataSet GetABFOLGE(DataRow dwABPOS)
        {

            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;

            try
            {
                // Filled through an OracleDataAdapter directly, so the connection is opened first
                // when closed.
                if (OracleDB.State == ConnectionState.Closed)
                    OracleDB.Open();
                OracleCommand cmd = OracleDB.CreateCommand();
                cmd.CommandText = @" SELECT DISTINCT LSLIEFNA,LSNAME1 FROM ABFOLGE F,LIEFDAT L 
                            WHERE ABFMANDANT='00' 
                            AND  ABFAUFKRS=:ABFAUFKRS 
                            AND ABFAUFLFD=:ABFAUFLFD
                            AND ABFAUFPOS=:ABFAUFPOS 
                            AND F.ABFLIEFNR=L.LSLIEFNR";
                cmd.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                cmd.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                cmd.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                OracleDataAdapter da = new OracleDataAdapter(cmd);
                da.Fill(dsABPOS);
                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABFOLGE";
                    string fproduces = "";
                    foreach (DataRow drABPOS in dtABPOS.Rows)
                    {
                        string strColumn = "LSNAME1";
                        byte[] sb_zh = Encoding.GetEncoding("ISO-8859-1").GetBytes(drABPOS[strColumn].ToString().Trim());
                        string afterconver = Encoding.GetEncoding("gb2312").GetString(sb_zh);
                        drABPOS[strColumn] = afterconver;
                        string strProducer = "";
                        strProducer = afterconver + ";";
                        // Uses the same whole-entry dedup and separator trimming as GetGWBORDER.
                        // The query's DISTINCT covers LSLIEFNA and LSNAME1 together, so two
                        // suppliers with the same name are listed once here.
                        if (!(";" + fproduces).Contains(";" + strProducer))
                        {
                            fproduces = fproduces + strProducer;
                        }
                    }

                    string FPRODUCERS = fproduces;
                    FPRODUCERS += "***";
                    FPRODUCERS = FPRODUCERS.Replace(";***", "");
                    FPRODUCERS = FPRODUCERS.Replace("***", "");
                    FPRODUCERS = FPRODUCERS.Replace(";", System.Environment.NewLine);
                    dwABPOS["FPRODUCER"] = FPRODUCERS;
                    Tracer.Verbose(" 后整理厂", FPRODUCERS);
                }
                dReturn.Merge(dsABPOS);
                
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dReturn;

        }

        /// <summary>
        /// Fetches reserved orders through the base method, using a row that holds only the
        /// position key. It walks the RESERVEDORDER rows to build GWBORDER, GPBORDER and WPRODUCER,
        /// widens three end dates and registers a WVFactory per new DI order. OrderNum is not
        /// forwarded; the base call gets an empty string.
        /// </summary>
        public override DataSet GetReservedOrder(DataRow dwABPOS, ref System.Collections.ArrayList listDIOrder, ref System.Collections.ArrayList listPROrder, string OrderNum = "")
        {
            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            // drTemp has dwABPOS's columns, but only the three key fields are set, so the base
            // lookup sees nothing else from the row.
            DataRow drTemp = dwABPOS.Table.Clone().NewRow();
            // The three dates are read as numbers and can only grow below. An empty or non-numeric
            // value throws before the try block and reaches the caller.
            double WFPENDDATE = Convert.ToDouble(dwABPOS["WFPENDDATE"].ToString());
            double GRPENDDATE = Convert.ToDouble(dwABPOS["GRPENDDATE"].ToString());
            double GRAENDDATE = Convert.ToDouble(dwABPOS["GRAENDDATE"].ToString());
            try
            {
                drTemp["ABPAUFKRS"] = dwABPOS["ABPAUFKRS"].ToString();
                drTemp["ABPAUFLFD"] = dwABPOS["ABPAUFLFD"].ToString();
                drTemp["ABPAUFPOS"] = dwABPOS["ABPAUFPOS"].ToString();
                dsABPOS = base.GetReservedOrder(drTemp, ref listDIOrder, ref listPROrder, "");
                if (dsABPOS.Tables.Count > 0)
                {
                    string ABPAUFART = "";
                    string producer = "";
                    string orderKey = "";
                    string diOrderKey = "";
                    string GWBORDER = "";
                    string GPBORDER = "";
                    string WPRODUCER = "";
                    string currentProducer = "";
                    double ABPEALFM = 0;
                    double ABPWVDAT = 0;
                    double ABPERLDAT = 0;
                    double ABPLIEFDAT = 0;
                    WVFactory factory;
                    // The loop indexes Tables["RESERVEDORDER"], so the base result must contain
                    // that table whenever it has any table.
                    foreach (DataRow drOrder in dsABPOS.Tables["RESERVEDORDER"].Rows)
                    {
                        ABPAUFART = drOrder["ABPAUFART"].ToString().Trim();
                        orderKey = drOrder["ABPAUFKRS"].ToString() + "-" + drOrder["ABPAUFLFD"].ToString() + "-" + drOrder["ABPAUFPOS"].ToString();
                        producer = drOrder["EXTPRODUCER"].ToString();
                        currentProducer = producer;
                        // Each supplier is listed once using the ';'-wrapped test. ABPEALFM is
                        // overwritten per row, so GRALENG gets the last row's value.
                        if (!(";" + WPRODUCER).Contains(";" + producer + ";"))
                        {
                            WPRODUCER = WPRODUCER + producer + ";";
                        }
                        ABPEALFM = Convert.ToDouble(drOrder["ABPEALFM"]);
                        ABPWVDAT = Convert.ToDouble(drOrder["ABPWVDAT"].ToString());
                        // Each end date becomes the maximum of its starting value and every row's
                        // date. Example: a WFPENDDATE of 5 with rows whose ABPWVDAT is 3 and 8
                        // ends as 8.
                        if (WFPENDDATE < ABPWVDAT)
                            WFPENDDATE = ABPWVDAT;
                        ABPLIEFDAT = Convert.ToDouble(drOrder["ABPLIEFDAT"].ToString());
                        if (GRPENDDATE < ABPLIEFDAT)
                            GRPENDDATE = ABPLIEFDAT;
                        ABPERLDAT = Convert.ToDouble(drOrder["ABPERLDAT"].ToString());
                        if (GRAENDDATE < ABPERLDAT)
                            GRAENDDATE = ABPERLDAT;
                        // A DI row registers its own key. That key also becomes
                        // WBAUFKRS/WBAUFLFD/WBAUFPOS of dwABPOS, so with several DI rows the last
                        // new one remains.
                        if (ABPAUFART == "DI" && !GWBORDER.Contains(orderKey + ";"))
                        {
                            GWBORDER = GWBORDER + orderKey + ";";
                            listDIOrder.Add(orderKey);
                            // Each WVFactory gets the order key and supplier and copies
                            // descriptive fields from dwABPOS, so those columns must exist in the
                            // row.
                            factory = new WVFactory(orderKey, currentProducer);
                            factory.PBFactoryName = currentProducer;
                            factory.VKPAUFNUM = dwABPOS["VKPAUFNUM"].ToString();
                            factory.KDKUNDNA = dwABPOS["KDKUNDNA"].ToString();
                            factory.VKPWUTERM = dwABPOS["VKPWUTERM"].ToString();
                            factory.STDBATCHNO = dwABPOS["STDBATCHNO"].ToString();
                            factory.ARTICLE = dwABPOS["ARTICLE"].ToString();
                            factory.SBEAMLENG = dwABPOS["SBEAMLENG"].ToString();
                            factory.WEFTYARNSTATUS = dwABPOS["WEFTYARNSTATUS"].ToString();
                            factory.SBEAMNO = dwABPOS["SBEAMNO"].ToString();
                            listWVOrder.Add(factory);
                            dwABPOS["WBAUFKRS"] = drOrder["ABPAUFKRS"].ToString();
                            dwABPOS["WBAUFLFD"] = drOrder["ABPAUFLFD"].ToString();
                            dwABPOS["WBAUFPOS"] = drOrder["ABPAUFPOS"].ToString();
                        }
                        // A PR row registers the DI order it refers to through the ABADI* columns,
                        // unless that key is already listed or equals the literal excluded here.
                        // Its own key is always appended to GPBORDER and listPROrder, even when
                        // repeated.
                        if (ABPAUFART == "PR")
                        {
                            diOrderKey = drOrder["ABADIAUFKRS"].ToString() + "-" + drOrder["ABADIAUFLFD"].ToString() + "-" + drOrder["ABADIAUFPOS"].ToString();
                            if (!GWBORDER.Contains(diOrderKey + ";") && diOrderKey != "  -000000-000")
                            {
                                GWBORDER = GWBORDER + diOrderKey + ";";
                                listDIOrder.Add(diOrderKey);
                                factory = new WVFactory(diOrderKey, currentProducer);
                                factory.PBFactoryName = currentProducer;
                                factory.VKPAUFNUM = dwABPOS["VKPAUFNUM"].ToString();
                                factory.KDKUNDNA = dwABPOS["KDKUNDNA"].ToString();
                                factory.VKPWUTERM = dwABPOS["VKPWUTERM"].ToString();
                                factory.STDBATCHNO = dwABPOS["STDBATCHNO"].ToString();
                                factory.ARTICLE = dwABPOS["ARTICLE"].ToString();
                                factory.SBEAMLENG = dwABPOS["SBEAMLENG"].ToString();
                                factory.WEFTYARNSTATUS = dwABPOS["WEFTYARNSTATUS"].ToString();
                                factory.SBEAMNO = dwABPOS["SBEAMNO"].ToString();
                                listWVOrder.Add(factory);
                            }
                            GPBORDER = GPBORDER + orderKey + ";";
                            listPROrder.Add(orderKey);
                        }
                    }
                    // GWBORDER and WPRODUCER lose their trailing ';', while GPBORDER keeps it; for
                    // example 'a;b;' is stored as written.
                    dwABPOS["GRALENG"] = ABPEALFM;
                    GWBORDER += "***";
                    GWBORDER = GWBORDER.Replace(";***", "");
                    GWBORDER = GWBORDER.Replace("***", "");
                    dwABPOS["GWBORDER"] = GWBORDER;
                    dwABPOS["GPBORDER"] = GPBORDER;
                    WPRODUCER += "***";
                    WPRODUCER = WPRODUCER.Replace(";***", "");
                    WPRODUCER = WPRODUCER.Replace("***", "");
                    dwABPOS["WPRODUCER"] = WPRODUCER;
                    dwABPOS["WFPENDDATE"] = WFPENDDATE;
                    dwABPOS["GRPENDDATE"] = GRPENDDATE;
                    dwABPOS["GRAENDDATE"] = GRAENDDATE;
                }
                dReturn.Merge(dsABPOS);
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dReturn;
        }

        /// <summary>
        /// The base build runs first. The rest works on a detached copy of the row: GetABFOLGE and
        /// GetGWBORDER fill FPRODUCER and GPRODUCER into it, and the finally block computes
        /// FGWASTAGE and copies all values back into dwABPOS.
        /// </summary>
        public override void BuildABPOS(DataRow dwABPOS)
        {
            base.BuildABPOS(dwABPOS);
            // Clone copies only the schema and NewRow leaves the copy detached, so writes to
            // drTemp do not touch dwABPOS until ItemArray is copied back.
            DataRow drTemp = dwABPOS.Table.Clone().NewRow();
            drTemp.ItemArray = dwABPOS.ItemArray;
            ABPOS = drTemp["ABPAUFKRS"].ToString() + "." + drTemp["ABPAUFLFD"].ToString() + "." + drTemp["ABPAUFPOS"].ToString();
            Name = ABPOS;
            Tracer.Verbose(ThreadID.ToString(), "查询开始:[" + ThreadID.ToString() + "] :" + ABPOS);
            try
            {
                GetABFOLGE(drTemp);
                GetGWBORDER(drTemp);
                Tracer.Verbose(ThreadID.ToString(), "查询结束:[" + ThreadID.ToString() + "] :" + ABPOS);
            }
            catch (System.Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            finally
            {
                // Runs in finally, so the copy-back and the progress event happen even when a
                // lookup throws. Its own catch means an error here is logged instead of escaping.
                try
                {
                    if (drTemp["GMETER"].ToString().Trim() == "")
                        drTemp["GMETER"] = 0;
                    decimal GMETER = Convert.ToDecimal(drTemp["GMETER"].ToString());
                    decimal FMETER = Convert.ToDecimal(drTemp["FMETER"].ToString());
                    decimal FGWASTAGE = 0;
                    // FGWASTAGE is GMETER as a percent of FMETER, rounded to 2 places, and stays 0
                    // when FMETER is 0 or less; GMETER 1050 and FMETER 1000 give 105.00. An empty
                    // FMETER throws in Convert.ToDecimal, the inner catch logs it and dwABPOS is
                    // not updated.
                    if (FMETER > 0)
                    {
                        FGWASTAGE = Math.Round(100 * GMETER / FMETER, 2);
                    }
                    drTemp["FGWASTAGE"] = FGWASTAGE;
                    dwABPOS.ItemArray = drTemp.ItemArray;
                    // The message carries the FinishedJobs and TotalJobs tokens exactly as
                    // written.
                    string percent = "查询进展:[" + ThreadID.ToString() + "] 完成<-FinishedJobs->/<-TotalJobs->";
                    EventDispatcher.Instance.RaiseStatus(percent, StatusEventType.Undefine);
                }
                catch (System.Exception ex)
                {
                    Tracer.Error(ex.StackTrace, ex);
                }
            }
        }
    }
}
