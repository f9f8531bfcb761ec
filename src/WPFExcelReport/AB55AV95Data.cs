/*
 * Gathers production-progress details for one order position, identified by the ABPAUFKRS,
 * ABPAUFLFD and ABPAUFPOS fields of a DataRow. It runs parameterised Oracle queries through the
 * inherited Connect2Proxy and writes what it finds back into that row. BuildABPOS drives the work:
 * it copies the row, runs GetVKPOS, GetFFABRICEINFOByDI, GetReservedOrder, GetABFOLGE, GetSBATCHNO
 * and GetMATYARNINFO in that order against the copy, and copies the result back even when a step
 * fails. Later steps depend on fields that earlier ones write; for example, VWORDERNUM from
 * GetReservedOrder feeds the query in GetSBATCHNO. Text columns arrive as ISO-8859-1 strings
 * holding GB2312 bytes and are re-decoded, and several outputs are semicolon lists built with one
 * shared de-duplicate-and-trim pattern.
 */
using ReflectionStudio.Core.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Text;

namespace WPFExcelReport
{
    /// <summary>
    /// Derives from BaseFunction and uses its Connect2Proxy, DivideBy100, SetDefault, OracleDB,
    /// proxy, ABPOS and ThreadID members. It overrides GetVKPOS, GetReservedOrder and BuildABPOS.
    /// Apart from GetVKPOS, every method here catches its own exceptions, logs them through Tracer
    /// and still returns a DataSet.
    /// </summary>
    public class AB55AV95Data : BaseFunction
    {
        /// <summary>
        /// Only read in BuildABPOS, where it goes in front of the order key in log messages.
        /// Nothing in this class assigns it, so it stays 0 unless a caller sets it.
        /// </summary>
        public int ThreadCount;

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public AB55AV95Data() : base()
        {
        }

        /// <summary>
        /// Passes the global parameter dictionary to the base constructor and does no setup of its
        /// own.
        /// </summary>
        public AB55AV95Data(Dictionary<String, Object> DicGlobalPara) : base(DicGlobalPara)
        {
        }

        /// <summary>
        /// Hands the connection and proxy to the base together with a fixed blank string. This
        /// connection is the one the finalizer below closes.
        /// </summary>
        public AB55AV95Data(OracleConnection _OracleDB, IntexReptServBLClient _proxy)
          : base(_OracleDB, _proxy, "        ")
        {
        }

        /// <summary>
        /// 析构
        /// </summary>
        ~AB55AV95Data()
        {
            // When the object is finalized, the connection in OracleDB is closed if one is set.
            // GetReservedOrder hands this same connection object to an AB45AV95Data helper, so the
            // close also affects any object still holding it.
            if (OracleDB != null)
            {
                OracleDB.Close();
            }
        }


        #endregion


        //------------查询进展

        #region public DataSet GetABPOS(DataRow dwABPOS)
        public DataSet GetABPOS(DataRow dwABPOS)
        {
            // The result gets an empty ABPOS table up front, so callers find that table even when
            // the query returns nothing or throws. On success, the query's table, renamed ABPOS,
            // is merged into it.
            DataSet dsRst = new DataSet();
            dsRst.Tables.Add("ABPOS");
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;
            try
            {
                OracleCommand Command = OracleDB.CreateCommand();
                String wAUFKRS = dwABPOS["ABPAUFKRS"].ToString();
                String wAUFLFD = dwABPOS["ABPAUFLFD"].ToString();
                String wAUFPOS = dwABPOS["ABPAUFPOS"].ToString();
                String wART = dwABPOS["ABPART"].ToString();
                // Looks up one exact position: KRS, LFD and POS must match, and ABPERLKZ must
                // equal the row's value. ABPART is matched as a substring, so an empty ABPART
                // matches any non-null article.
                String sSQL = "SELECT DISTINCT ABPAUFKRS,ABPAUFLFD,ABPWVDAT,ABPAUFPOS,ABPART, ABPVAR, ABPEALFM,ABPFARBE,'#' AS GAART,'#' AS GAVAR,'#' AS GAFARBE,ABPBESCHICH,ABPRESMGE,ABPSOLLMENGE1,ABPRESSTK,ABPZUGSTK,ABPLIEFDAT,P.ABPERLKZ,P.ABPERLDAT,LSNAME1 AS WPRODUCER,WARFDDIS AS GWEFTDEN,WAEINZNR AS GREEDNO,'' AS WEFTYARNSTATUS,ABADIAUFKRS AS WBAUFKRS,ABADIAUFLFD AS WBAUFLFD,ABADIAUFPOS AS WBAUFPOS,ABPAUFART,ABFKENNUNG,ABFISTARTDAT,ABFIENDDAT FROM ABPOS P LEFT JOIN WASTAMM ON P.ABPART=WAVWART AND TRIM(WAVWVAR)=TRIM(ABPVAR) LEFT JOIN ABAUFM ON ABAAPOS='0001' AND ABAAUFKRS=ABPAUFKRS AND ABAAUFLFD=ABPAUFLFD AND ABAAUFPOS=ABPAUFPOS  LEFT JOIN LIEFDAT L ON  P.ABPLIEFNR=L.LSLIEFNR LEFT JOIN ABFOLGE F ON F.ABFAUFKRS=P.ABPAUFKRS AND F.ABFAUFLFD=P.ABPAUFLFD AND F.ABFAUFPOS=P.ABPAUFPOS AND ABFKENNUNG='RP'  WHERE ABPMANDANT='00' AND ABPERLKZ=:ABPERLKZ   AND ABPAUFKRS=:ABPAUFKRS AND ABPAUFLFD =:ABPAUFLFD AND ABPAUFPOS =:ABPAUFPOS AND ABPART LIKE '%' || :ABPART || '%'  ORDER BY  1,2,3";

                Command.CommandText = sSQL;

                // OracleClient binds parameters by name, so adding them in a different order from
                // the SQL text is fine. Each row value goes through ToString, so a DBNull becomes
                // an empty string.
                Command.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                Command.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                Command.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                Command.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                Command.Parameters.Add("ABPART", OracleType.NVarChar).Value = wART;

                // The inherited Connect2Proxy runs the command and returns a DataSet; only its
                // first table is used.
                dsABPOS = Connect2Proxy(Command);

                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABPOS";
                    //除以百
                    Queue qualifiedCol = new Queue();
                    // The queued column names are handed to the inherited DivideBy100 in a single
                    // call for the whole table.
                    qualifiedCol.Enqueue("ABPSOLLMENGE1");
                    qualifiedCol.Enqueue("ABPRESMGE");
                    qualifiedCol.Enqueue("GWEFTDEN");
                    qualifiedCol.Enqueue("SBEAMLENG");
                    qualifiedCol.Enqueue("ABPEALFM");
                    DivideBy100(dtABPOS, qualifiedCol);

                    //解码

                    byte[] btDec;
                    string sDec;
                    String strTemp = "";
                    foreach (DataRow dwTemp in dtABPOS.Rows)
                    {
                        strTemp = "ABPFARBE";
                        // ISO-8859-1 maps each character from 0 to 255 to the byte of the same
                        // value, so GetBytes returns the raw stored bytes for the GB2312 decoder.
                        // Trimming happens before re-encoding, so decoded values carry no padding.
                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp[strTemp].ToString().Trim());
                        //输入的中文信息登陆是经过gb2312编码的，编码后存储进入remix数据库中（采用的是ISO8859-1编码），故取出后先按ISO8859-1进行解码才能得到原来的内容，然后再按gb2312解码。
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp[strTemp] = sDec;

                        strTemp = "GREEDNO";
                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp[strTemp].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp[strTemp] = sDec;

                        strTemp = "WPRODUCER";
                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp[strTemp].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp[strTemp] = sDec;


                    }

                    // Merge matches tables by name, so the renamed ABPOS rows land in the
                    // pre-created ABPOS table of dsRst.
                    dsRst.Merge(dsABPOS);

                }
            }
            catch (Exception err)
            {
                // Any failure, including a column missing from dwABPOS, is only logged. The caller
                // still gets dsRst, which at least has its empty ABPOS table.
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }
        #endregion

        #region public DataSet LoadABPOS(DataRow dwABPOS)
        /// <summary>
        /// 按DI订单读取其下的PR订单
        /// </summary>
        /// <param name="dwABPOS"></param>
        /// <returns></returns>
        public DataSet LoadABPOS(DataRow dwABPOS)
        {

            // Unlike GetABPOS, rows are found through ABAUFM. The result is every PR position
            // whose ABADIAUFKRS, ABADIAUFLFD and ABADIAUFPOS contain the given KRS, LFD and POS.
            // ABPERLKZ and ABPART are filtered the same way as in GetABPOS.
            DataSet dsRst = new DataSet();
            dsRst.Tables.Add("ABPOS");
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;
            try
            {

                OracleCommand Command = OracleDB.CreateCommand();
                String wAUFKRS = dwABPOS["ABPAUFKRS"].ToString();
                String wAUFLFD = dwABPOS["ABPAUFLFD"].ToString();
                String wAUFPOS = dwABPOS["ABPAUFPOS"].ToString();
                String wART = dwABPOS["ABPART"].ToString();
                String sSQL = "SELECT DISTINCT ABPAUFKRS,ABPAUFLFD,ABPWVDAT,ABPAUFPOS,ABPART, ABPVAR, ABPEALFM,ABPFARBE,'#' AS GAART,'#' AS GAVAR,'#' AS GAFARBE,ABPBESCHICH,ABPRESMGE,ABPSOLLMENGE1,ABPRESSTK,ABPZUGSTK,ABPLIEFDAT,P.ABPERLKZ,P.ABPERLDAT,LSNAME1 AS WPRODUCER,WARFDDIS AS GWEFTDEN,WAEINZNR AS GREEDNO,'' AS WEFTYARNSTATUS,ABADIAUFKRS AS WBAUFKRS,ABADIAUFLFD AS WBAUFLFD,ABADIAUFPOS AS WBAUFPOS,ABPAUFART,ABFKENNUNG,ABFISTARTDAT,ABFIENDDAT FROM ABPOS P LEFT JOIN WASTAMM ON P.ABPART=WAVWART AND TRIM(WAVWVAR)=TRIM(ABPVAR) LEFT JOIN ABAUFM ON ABAAPOS='0001' AND ABAAUFKRS=ABPAUFKRS AND ABAAUFLFD=ABPAUFLFD AND ABAAUFPOS=ABPAUFPOS  LEFT JOIN LIEFDAT L ON  P.ABPLIEFNR=L.LSLIEFNR LEFT JOIN ABFOLGE F ON F.ABFAUFKRS=P.ABPAUFKRS AND F.ABFAUFLFD=P.ABPAUFLFD AND F.ABFAUFPOS=P.ABPAUFPOS AND ABFKENNUNG='RP'  WHERE ABPMANDANT='00'   AND ABPAUFART='PR' AND ABPERLKZ=:ABPERLKZ  AND ABADIAUFKRS LIKE '%' || :WAUFKRS || '%' AND ABADIAUFLFD LIKE '%' || :WAUFLFD || '%' AND ABADIAUFPOS LIKE '%' || :WAUFPOS || '%' AND ABPART LIKE '%' || :ABPART || '%'  ORDER BY  1,2,3";

                Command.CommandText = sSQL;
                Command.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                // These are substring patterns, so empty key values match every PR position with a
                // non-null link. A value such as 01 also matches 0010.
                Command.Parameters.Add("WAUFKRS", OracleType.NVarChar).Value = wAUFKRS;
                Command.Parameters.Add("WAUFLFD", OracleType.NVarChar).Value = wAUFLFD;
                Command.Parameters.Add("WAUFPOS", OracleType.NVarChar).Value = wAUFPOS;
                Command.Parameters.Add("ABPART", OracleType.NVarChar).Value = wART;

                dsABPOS = Connect2Proxy(Command);

                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABPOS";
                    //除以百
                    Queue qualifiedCol = new Queue();
                    qualifiedCol.Enqueue("ABPSOLLMENGE1");
                    qualifiedCol.Enqueue("ABPRESMGE");
                    qualifiedCol.Enqueue("GWEFTDEN");
                    qualifiedCol.Enqueue("SBEAMLENG");
                    qualifiedCol.Enqueue("ABPEALFM");
                    // The same scaling and GB2312 decoding as in GetABPOS is applied to the PR
                    // rows before the merge.
                    DivideBy100(dtABPOS, qualifiedCol);

                    //解码

                    byte[] btDec;
                    string sDec;
                    String strTemp = "";
                    foreach (DataRow dwTemp in dtABPOS.Rows)
                    {
                        strTemp = "ABPFARBE";
                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp[strTemp].ToString().Trim());
                        //输入的中文信息登陆是经过gb2312编码的，编码后存储进入remix数据库中（采用的是ISO8859-1编码），故取出后先按ISO8859-1进行解码才能得到原来的内容，然后再按gb2312解码。
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp[strTemp] = sDec;

                        strTemp = "GREEDNO";
                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp[strTemp].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp[strTemp] = sDec;

                        strTemp = "WPRODUCER";
                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp[strTemp].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp[strTemp] = sDec;


                    }

                    dsRst.Merge(dsABPOS);

                }
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }
        #endregion

        #region public override DataSet GetVKPOS(DataRow dwABPOS)
        public override DataSet GetVKPOS(DataRow dwABPOS)
        {

            DataSet dsRst = base.GetVKPOS(dwABPOS);

            String sReserveOrderArt = "";
            String strQuent = "";
            string sDec = "";

            // If the base result has no ABAUFM table, dwABPOS is left untouched and the base
            // DataSet is returned as is.
            if (dsRst.Tables.Contains("ABAUFM"))
            {
                foreach (DataRow dwREORDER in dsRst.Tables["ABAUFM"].Rows)
                {
                    sReserveOrderArt = dwREORDER["ABAVKAUFTYP"].ToString().Trim();

                    // Only rows whose trimmed ABAVKAUFTYP is K copy their fields onto dwABPOS.
                    // With several such rows, the last one's values remain. There is no try block
                    // here, so a missing column throws to the caller.
                    if (sReserveOrderArt == "K")
                    {
                        dwABPOS["VKPAUFKRS"] = dwREORDER["ABAVKAUFKRS"];
                        dwABPOS["VKPAUFLFD"] = dwREORDER["ABAVKAUFLFD"];
                        dwABPOS["VKPAUFPOS"] = dwREORDER["ABAVKAUFPOS"];
                        dwABPOS["KDKUNDNA"] = dwREORDER["KDKUNDNA"];
                        dwABPOS["ABARESQTY"] = dwREORDER["ABARESQTY"];
                        dwABPOS["VKPMENGE1"] = dwREORDER["VKPMENGE1"];
                        dwABPOS["STDBATCHNO"] = dwREORDER["STDBATCHNO"];
                        dwABPOS["VKPWUTERM"] = dwREORDER["VKPWUTERM"];
                        dwABPOS["VKPPOSTYP"] = dwREORDER["VKPPOSTYP"];

                        // The trace text is the three copied keys joined with dots; for example,
                        // keys A, 000123 and 0001 give A.000123.0001.
                        Tracer.Verbose(" 留位到客单", dwABPOS["VKPAUFKRS"].ToString() + "." + dwABPOS["VKPAUFLFD"].ToString() + "." + dwABPOS["VKPAUFPOS"].ToString());

                    }

                }
            }
            return dsRst;
        }

        #endregion

        #region  public  DataSet GetFFABRICEINFOByDI(DataRow dwABPOS)
        /// <summary>
        /// 后整信息：发货工厂 ，型号
        /// </summary>
        public  DataSet GetFFABRICEINFOByDI(DataRow dwABPOS)
        {
            DataSet dsRst = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;

            try
            {
                OracleCommand Command = OracleDB.CreateCommand();
                // Finds VA positions linked to the given order through ABAUFM. ABAUFM's ABAAUFKRS,
                // ABAAUFLFD and ABAAUFPOS must equal the row's keys, and its ABAVKAUF fields name
                // the VA position. The finish text comes from ABPOS and the supplier name comes
                // via ABFOLGE and LIEFDAT.
                String sSQL = "SELECT DISTINCT P.ABPAUFKRS as FAUFKRS,P.ABPAUFLFD AS FAUFLFD,P.ABPAUFPOS AS FAUFPOS,P.ABPBESCHICH AS FFINISH,LSLIEFNA,LSNAME1 AS FPRODUCER  FROM ABPOS P LEFT JOIN ABAUFM M ON P.ABPAUFKRS=M.ABAVKAUFKRS AND P.ABPAUFLFD=M.ABAVKAUFLFD AND P.ABPAUFPOS=M.ABAVKAUFPOS LEFT JOIN ABFOLGE F ON  P.ABPAUFKRS=ABFAUFKRS AND P.ABPAUFLFD= ABFAUFLFD AND P.ABPAUFPOS=F.ABFAUFPOS LEFT JOIN LIEFDAT L ON  F.ABFLIEFNR=L.LSLIEFNR WHERE P.ABPAUFART ='VA' AND  M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS";

                Command.CommandText = sSQL;

                Command.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                Command.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                Command.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();


                dsABPOS = Connect2Proxy(Command);

                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    // Unlike GetABPOS, no table is pre-added here, so dsRst has no tables when the
                    // query returns none.
                    dtABPOS.TableName = "ABFOLGE";
                    //解码

                    byte[] btDec;
                    string sDec;

                    foreach (DataRow dwTemp in dtABPOS.Rows)
                    {
                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp["FPRODUCER"].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp["FPRODUCER"] = sDec;
                        // Each row also writes into dwABPOS and overwrites the previous row's
                        // values. With several VA positions, only the last row's producer and
                        // finish stay on the order row.
                        dwABPOS["FPRODUCER"] = sDec;

 
                        btDec = Encoding.GetEncoding("ISO-8859-1")
                       .GetBytes(dwTemp["FFINISH"].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp["FFINISH"] = sDec;
                        dwABPOS["FFINISH"] = sDec;

                        Tracer.Verbose(" 后整理：", dwABPOS["FFINISH"].ToString()+ " 在工厂"+dwABPOS["FPRODUCER"].ToString());
                    }

                }

                dsRst.Merge(dsABPOS);

            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }
        #endregion

        #region  private  DataSet GetSBATCHNOByDI(DataRow dwABPOS)
        /// <summary>
        /// 浆染信息：缸号，浆纱厂
        /// </summary>
        private DataSet GetSBATCHNOByDI(DataRow dwABPOS)
        {
            DataSet dsRst = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;


            try
            {
                //ABAAUFKRS:生产订单->创建ABPAUFKRS:VA订单
                String wBAUFKRS = dwABPOS["WBAUFKRS"].ToString();
                // The WB fields are the ABADI keys selected as WBAUFKRS, WBAUFLFD and WBAUFPOS in
                // GetABPOS and LoadABPOS, so they must already be on the row.
                String wBAUFLFD = dwABPOS["WBAUFLFD"].ToString();
                String wBAUFPOS = dwABPOS["WBAUFPOS"].ToString();
                //未留位
                if(wBAUFLFD == "000000")
                {
                    // An all-zero WBAUFLFD returns early with a DataSet that has no tables, and
                    // SIZEBATCHNO and SPRODUCER are left unset on the row.
                    return dsRst;
                }
                OracleCommand Command = OracleDB.CreateCommand();
                // Looks up VW positions whose ABAUFM row points back at the WB keys through its
                // ABAVKAUF fields. This is the reverse direction of the join in
                // GetFFABRICEINFOByDI.
                String sSQL = "SELECT DISTINCT P.ABPAUFKRS as SBAUFKRS,P.ABPAUFLFD AS SBAUFLFD,P.ABPAUFPOS AS SBAUFPOS,LSLIEFNA,LSNAME1 AS SPRODUCER  FROM ABPOS P LEFT JOIN ABAUFM M ON  P.ABPAUFKRS=M.ABAAUFKRS AND P.ABPAUFLFD=M.ABAAUFLFD AND P.ABPAUFPOS=M.ABAAUFPOS LEFT JOIN ABFOLGE F ON  P.ABPAUFKRS=ABFAUFKRS AND P.ABPAUFLFD= ABFAUFLFD AND P.ABPAUFPOS=F.ABFAUFPOS LEFT JOIN LIEFDAT L ON  F.ABFLIEFNR=L.LSLIEFNR WHERE P.ABPAUFART ='VW' AND  M.ABAVKAUFKRS=:ABPAUFKRS AND M.ABAVKAUFLFD=:ABPAUFLFD AND M.ABAVKAUFPOS=:ABPAUFPOS";


                Command.CommandText = sSQL;

                Command.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["WBAUFKRS"].ToString();
                Command.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["WBAUFLFD"].ToString();
                Command.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["WBAUFPOS"].ToString();


                dsABPOS = Connect2Proxy(Command);

                String  strTemp ="";
                string strSizeBatchNO = "";
                string strSPRODUCER = "";

                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABFOLGE";
                    //解码

                    byte[] btDec;
                    string sDec;

                    foreach (DataRow dwTemp in dtABPOS.Rows)
                    {
                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp["SPRODUCER"].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp["SPRODUCER"] = sDec;


                        // A batch entry is KRS, LFD and POS run together plus a semicolon. The
                        // strTemp != ";" test skips rows where all three are empty, and Contains
                        // keeps each entry once.
                        strTemp = dwTemp["SBAUFKRS"].ToString().Trim() + dwTemp["SBAUFLFD"].ToString().Trim() + dwTemp["SBAUFPOS"].ToString().Trim() + ";";
                        if (!strSizeBatchNO.Contains(strTemp) && strTemp != ";")
                        {
                            strSizeBatchNO += strTemp;
                        }

                        strTemp = dwTemp["SPRODUCER"].ToString().Trim() + ";";
                        // Producer names are checked with a leading semicolon on both sides, so
                        // only whole entries count as duplicates. For example, with the list AB; a
                        // new B; is not found in ;AB; and is still added.
                        if (!(";" + strSPRODUCER).Contains(";" + strTemp) && strTemp != ";")
                        {
                            strSPRODUCER += strTemp;
                        }
                    }

                    // Appending *** and then removing ;*** strips exactly the final separator, and
                    // the second Replace clears the marker when the list was empty. Example: X;Y;
                    // becomes X;Y;***, then X;Y, and finally X and Y on separate lines.
                    strSizeBatchNO += "***";
                    strSizeBatchNO = strSizeBatchNO.Replace(";***", "");
                    strSizeBatchNO = strSizeBatchNO.Replace("***", "");
                    strSizeBatchNO = strSizeBatchNO.Replace(";", Environment.NewLine);
                    dwABPOS["SIZEBATCHNO"] = strSizeBatchNO;

                    strSPRODUCER += "***";
                    strSPRODUCER = strSPRODUCER.Replace(";***", "");
                    strSPRODUCER = strSPRODUCER.Replace("***", "");
                    strSPRODUCER = strSPRODUCER.Replace(";", Environment.NewLine);
                    dwABPOS["SPRODUCER"] = strSPRODUCER;

                    Tracer.Verbose(" 浆纱厂", strSPRODUCER);

                }



                dsRst.Merge(dsABPOS);
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }
        #endregion

        #region public override DataSet GetReservedOrder(DataRow dwABPOS, ref ArrayList listDIOrder, ref ArrayList listPROrder, string OrderNum = "")
        /// <summary>
        /// Looks up the orders reserved against the WB keys through the base implementation. It
        /// then folds the VW and GP rows of the RESERVEDORDER table onto dwABPOS: dates, the VW
        /// order numbers in VWORDERNUM, producers in SPRODUCER, and summed quantities in SBEAMLENG
        /// and SBEAMNO. For each VW row, an AB45AV95Data helper that shares this object's proxy and
        /// connection runs GetBABST and GetMATYARNINFO for that VW order.
        /// </summary>
        public override DataSet GetReservedOrder(DataRow dwABPOS, ref ArrayList listDIOrder, ref ArrayList listPROrder, string OrderNum = "")
        {

            AB45AV95Data AB45DSP = new AB45AV95Data();
            AB50AV95Data AB50DSP = new AB50AV95Data();
            AB45DSP.proxy = proxy;
            AB45DSP.OracleDB = OracleDB;

            DataSet dsRst = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;
            // A detached row with dwABPOS's schema but no values, used to hold keys. It first
            // carries the WB keys sent to the base query, then is overwritten with each VW row's
            // keys. Writing to it never changes dwABPOS's table.
            DataRow dwta = dwABPOS.Table.Clone().NewRow();

            
            try
            {
                dwta["ABPAUFKRS"] = dwABPOS["WBAUFKRS"].ToString();
                dwta["ABPAUFLFD"] = dwABPOS["WBAUFLFD"].ToString();
                dwta["ABPAUFPOS"] = dwABPOS["WBAUFPOS"].ToString();

                
                // listDIOrder and listPROrder are passed by reference, so whatever the base adds
                // stays visible to the caller, along with the VW orders added below.
                dsABPOS = base.GetReservedOrder(dwta, ref listDIOrder, ref listPROrder, OrderNum);

                if (dsABPOS.Tables.Count > 0)
                {
                    //临时变量
                    //循环结束，将数据写到目标记录中。
                    string sReserveOrderArt = "";
                    string strOrderItem = "";
                    string strTemp = "";
                    string strOrderNUM = "";
                    string strProducer = "";
                    double DSBEAMLENG = 0;
                    int ISBEAMNO = 0;

                    //循环处理数据，准备赋值
                    foreach (DataRow dwREORDER in dsABPOS.Tables["RESERVEDORDER"].Rows)
                    {

                        sReserveOrderArt = dwREORDER["ABPAUFART"].ToString().Trim();

                        if (sReserveOrderArt == "VW")
                        {

                            //浆退
                            dwta["ABPAUFKRS"] = dwREORDER["ABPAUFKRS"].ToString();
                            dwta["ABPAUFLFD"] = dwREORDER["ABPAUFLFD"].ToString();
                            dwta["ABPAUFPOS"] = dwREORDER["ABPAUFPOS"].ToString();
                            // Both helper calls receive the VW keys in dwta and the target row
                            // dwABPOS. They run once per VW row, so with several VW orders they
                            // run repeatedly against the same target row.
                            AB45DSP.GetBABST(dwta, dwABPOS);

                            AB45DSP.GetMATYARNINFO(dwta, dwABPOS);

                            DSBEAMLENG=DSBEAMLENG + System.Convert.ToDouble(dwREORDER["ABPSOLLMENGE1"].ToString());
                            // ABPSOLLMENGE8 is parsed with Convert.ToInt16, so text that is not a
                            // whole number or lies outside -32768 to 32767 throws. The catch then
                            // ends the loop, and dwABPOS keeps only what earlier rows wrote,
                            // without VWORDERNUM or the totals. Example: values 12 and 8 on two VW
                            // rows give SBEAMNO 20.
                            ISBEAMNO =ISBEAMNO + System.Convert.ToInt16(dwREORDER["ABPSOLLMENGE8"].ToString());


                            //订单
                            strTemp = dwREORDER["ABPAUFKRS"].ToString() + "-" + dwREORDER["ABPAUFLFD"].ToString() + "-" + dwREORDER["ABPAUFPOS"].ToString();
                            //排产日期
                            dwABPOS["JSPLANDATE"] = dwREORDER["ABPWVDAT"];
                            //估计浆纱开始时间
                            dwABPOS["VWPSTARTDATE"] = dwREORDER["ABPERLDAT"];
                            // Like the assignments just above, these dates are overwritten by
                            // every VW row, so the last VW row in the table decides them.
                            // VWPSTARTDATE, VWAENDDATE and SBEAMDATE all take ABPERLDAT.
                            dwABPOS["VWPENDDATE"] = dwREORDER["ABPLIEFDAT"];
                            //实际浆纱开始时间
                            dwABPOS["VWAENDDATE"] = dwREORDER["ABPERLDAT"];
                            dwABPOS["SBEAMDATE"] = dwREORDER["ABPERLDAT"];
                            dwABPOS["VWFARBE"] = dwREORDER["BSFBEZ"];
                            // Order keys are written as KRS-LFD-POS. Each distinct key is appended
                            // to strOrderItem once and added to listPROrder at the same moment.
                            if (!strOrderItem.Contains(strTemp + ";"))
                            {
                                strOrderItem = strOrderItem + strTemp + ";";
                                listPROrder.Add(strTemp);
                            }

                            strTemp = dwREORDER["EXTPRODUCER"].ToString();
                            // Producers are de-duplicated by whole entry, as in GetSBATCHNOByDI.
                            // Unlike there, the final SPRODUCER list keeps its semicolons instead
                            // of line breaks.
                            if (!(";" + strProducer).Contains(";" + strTemp + ";"))
                            {
                                strProducer = strProducer + strTemp + ";";
                            }

                        }



                        // GP rows only set YDPENDDATE and YDAENDDATE, and with several GP rows the
                        // last one wins.
                        if (sReserveOrderArt == "GP")
                        {

                            //进库
                            dwABPOS["YDPENDDATE"] = dwREORDER["ABPLIEFDAT"];
                            dwABPOS["YDAENDDATE"] = dwREORDER["ABPERLDAT"];

                        }

                    }



                    // The trailing semicolon is removed with the *** marker technique. VWORDERNUM
                    // stays semicolon-separated, for example A-000123-0001;A-000124-0001, which is
                    // the form GetSBATCHNO searches with INSTR.
                    strOrderItem += "***";
                    strOrderItem = strOrderItem.Replace(";***", "");
                    strOrderItem = strOrderItem.Replace("***", "");
                    dwABPOS["VWORDERNUM"] = strOrderItem;

                    strProducer += "***";
                    strProducer = strProducer.Replace(";***", "");
                    strProducer = strProducer.Replace("***", "");
                    dwABPOS["SPRODUCER"] = strProducer;
                    // Both totals are written even when there is no VW row, giving 0 for each.
                    dwABPOS["SBEAMLENG"] = DSBEAMLENG;
                    dwABPOS["SBEAMNO"] = ISBEAMNO;

                }

                dsRst.Merge(dsABPOS);

            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }
        #endregion

        #region private  DataSet GetSBATCHNO(DataRow dwABPOS)
        /// <summary>
        /// 浆纱日期，开机缸号，上浆导纱、拉力伸长等等监管参数
        /// </summary>
        private  DataSet GetSBATCHNO(DataRow dwABPOS)
        {
            DataSet dsRst = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;


            try
            {
                OracleCommand Command = OracleDB.CreateCommand();
                // Selects BABEW rows with BBBS 13 or 21 whose BMAUFKRS-BMAUFLFD-BMAUFPOS key
                // occurs anywhere in VWORDERNUM. With VWORDERNUM A-1-2;B-3-4, a row keyed B-3-4
                // gives INSTR 7, which is above 0, so it matches. VWORDERNUM must therefore be
                // filled by GetReservedOrder first.
                String sSQL = " SELECT BBWERTDAT,BMBEM,BBBS FROM BABEW W "
                             + " LEFT JOIN BABST ON BMBAUMKRS=BBBAUMKRS AND BMBAUMLFD=BBBAUMLFD "
                               + "  WHERE BBBS IN ('13','21')  AND INSTR(:VWORDERNUM,BMAUFKRS||'-'||BMAUFLFD||'-'||BMAUFPOS)>0";


                Command.CommandText = sSQL;

                Command.Parameters.Add("VWORDERNUM", OracleType.NVarChar).Value = dwABPOS["VWORDERNUM"].ToString();



                dsABPOS = Connect2Proxy(Command);

                string strTemp = "";
                string strSN = "";
                string strSizeBatchNO = "";
                string strSPRODUCER = "";


                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "BABEW";

                    //解码

                    byte[] btDec;
                    string sDec;

                    foreach (DataRow dwTemp in dtABPOS.Rows)
                    {


                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp["BMBEM"].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp["BMBEM"] = sDec;


                        //上浆完毕
                        strSN = dwTemp["BBBS"].ToString().Trim();
                        // Only status 13 rows set SENDDATE, and a later status 13 row overwrites
                        // an earlier one. Status 21 rows contribute only to the batch list.
                        if (strSN == "13")
                        {
                            
                            //上浆时间
                            dwABPOS["SENDDATE"] = dwTemp["BBWERTDAT"];
                            Tracer.Verbose(" 浆纱完毕时间", dwABPOS["SENDDATE"].ToString());

                        }


                        strTemp = dwTemp["BMBEM"].ToString().Trim() + ";";
                        // BMBEM values are de-duplicated by whole entry with empty values skipped.
                        // They are then joined with line breaks into SIZEBATCHNO, the same way as
                        // the lists in GetSBATCHNOByDI.
                        if (!(";" + strSizeBatchNO).Contains(";" + strTemp) && strTemp != ";")
                        {
                            strSizeBatchNO += strTemp;
                        }

                    }

                    strSizeBatchNO += "***";
                    strSizeBatchNO = strSizeBatchNO.Replace(";***", "");
                    strSizeBatchNO = strSizeBatchNO.Replace("***", "");
                    strSizeBatchNO = strSizeBatchNO.Replace(";", Environment.NewLine);
                    dwABPOS["SIZEBATCHNO"] = strSizeBatchNO;
                    Tracer.Verbose(" 浆纱缸号", strSizeBatchNO);

                }



                dsRst.Merge(dsABPOS);
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }
        #endregion

        #region public  DataSet GetMATYARNINFO(DataRow dwUIABPOS, DataRow dwABPOS)

        /// <summary>
        /// Reads the weft yarn rows of the order keyed by dwUIABPOS and writes a summary into
        /// dwABPOS: the largest ZUNEUDAT into WFAENDDATE, a shortage text into GWEFTINFO and
        /// surplus yarn into WEFTYARNSTATUS. dwABPOS must already hold a numeric WFAENDDATE, and
        /// every returned row needs numeric ZUNEUDAT and GAKG values. Convert throws on empty text,
        /// and the catch then leaves dwABPOS unchanged.
        /// </summary>
        public  DataSet GetMATYARNINFO(DataRow dwUIABPOS, DataRow dwABPOS)
        {
            DataSet dsRst = new DataSet();
            dsRst.Tables.Add("GAAUF");
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;

            /*
             * 查询主档推荐到货日期ZUNEUDAT
             * 推荐日期取纬纱最后一个为主
             * 保存“XX订单还有未到的纬纱”到GWEFTINFO
             */
            try
            {
                OracleCommand Command = OracleDB.CreateCommand();
                String sSQL = "SELECT DISTINCT ZUNEUDAT, GAART,GAVAR,GAFARBE,GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7,'' AS WEFTYARNSTATUS FROM ABPOS P LEFT JOIN GAAUF F ON P.ABPAUFKRS=F.GAAUFKRS AND P.ABPAUFLFD=F.GAAUFLFD AND P.ABPAUFPOS=F.GAAUFPOS LEFT JOIN ZUTEI Z ON ZUAUFKRS=GAAUFKRS AND ZUAUFLFD=GAAUFLFD AND ZUAUFPOS=GAAUFPOS  WHERE GAAUFKRS=:ABPAUFKRS AND  GAAUFLFD=:ABPAUFLFD AND GAAUFPOS=:ABPAUFPOS";

                Command.CommandText = sSQL;

                Command.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwUIABPOS["ABPAUFKRS"].ToString();
                Command.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwUIABPOS["ABPAUFLFD"].ToString();
                Command.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwUIABPOS["ABPAUFPOS"].ToString();


                dsABPOS = Connect2Proxy(Command);

                
                int iWEFTNO = 0;
                string strTemp = "";
                string strWEFTINFO = "";
                string strYarnStatus = "";
                Decimal DECIMALKG1 = 0;
                Decimal DECIMALKG3 = 0;
                Decimal DECIMALKG5 = 0;
                Decimal DECIMALKG6 = 0;


                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "GAAUF";
                    //不同版本新加的字段需要设置默认值为“”,会影响最后的赋值
                    SetDefault(dtABPOS);
                    //除以百
                    Queue qualifiedCol = new Queue();
                    qualifiedCol.Enqueue("GAKG1");
                    qualifiedCol.Enqueue("GAKG3");
                    qualifiedCol.Enqueue("GAKG5");
                    qualifiedCol.Enqueue("GAKG6");

                    DivideBy100(dtABPOS, qualifiedCol);

                    //解码

                    byte[] btDec;
                    string sDec;

                    double dzunedat = 0;//缓冲
                    double dabpwevedat = 0;//缓冲
                    // The starting value is the row's current WFAENDDATE, so the result is the
                    // larger of it and every ZUNEUDAT, compared as plain numbers. Example: a start
                    // of 5 and ZUNEUDAT values 3 and 8 give 8.
                    dabpwevedat = System.Convert.ToDouble(dwABPOS["WFAENDDATE"].ToString());

                    foreach (DataRow dwTemp in dtABPOS.Rows)
                    {
                        //获取最大的纬纱到货日期
                        dzunedat = System.Convert.ToDouble(dwTemp["ZUNEUDAT"].ToString());
                        if (dabpwevedat < dzunedat)
                        {
                            dabpwevedat = dzunedat;
                        }

                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp["GAFARBE"].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp["GAFARBE"] = sDec;

                        // iWEFTNO counts every returned row, including fully supplied yarns, and
                        // becomes the total in the final message.
                        iWEFTNO = iWEFTNO + 1;
                        //比较需求和已发的量，首先获取GAKG1

                        strTemp = dwTemp["GAKG1"].ToString().Trim();
                        DECIMALKG1 = Convert.ToDecimal(strTemp);

                        strTemp = dwTemp["GAKG3"].ToString().Trim();
                        DECIMALKG3 = Convert.ToDecimal(strTemp);

                        strTemp = dwTemp["GAKG5"].ToString().Trim();
                        DECIMALKG5 = Convert.ToDecimal(strTemp);
                        
                        strTemp = dwTemp["GAKG6"].ToString().Trim();
                        DECIMALKG6 = Convert.ToDecimal(strTemp);

                        // Only yarns whose demand GAKG1 exceeds the issued GAKG5 are reported; the
                        // others add nothing to either text. Example after scaling: GAKG1 100,
                        // GAKG3 20, GAKG5 50 and GAKG6 30 qualify because 100 > 50.
                        if (DECIMALKG1 > DECIMALKG5)
                        {
                            strTemp = "";
                            strTemp = strTemp + dwTemp["GAART"].ToString().Trim() + ".";
                            strTemp = strTemp + dwTemp["GAVAR"].ToString().Trim() + ".";
                            strTemp += dwTemp["GAFARBE"].ToString().Trim();
                            strTemp = strTemp + "总需求" + DECIMALKG1.ToString() + "kg,";
                            strTemp = strTemp + "已留位" + DECIMALKG3.ToString() + "kg,";
                            strTemp = strTemp + "已发纱" + DECIMALKG5.ToString() + "kg,";
                            strTemp = strTemp + "已消耗" + DECIMALKG6.ToString() + "kg.";

                            //已发纱超量,单独保存
                            if (DECIMALKG5 - DECIMALKG6 > 0)
                            {
                                string temp1 = dwTemp["GAART"].ToString().Trim();
                                string temp2 = dwTemp["GAVAR"].ToString().Trim();
                                string temp3 = dwTemp["GAFARBE"].ToString().Trim();

                                // With the example values, issued minus consumed is 50 - 30 = 20,
                                // so this yarn's surplus entry ends with 20.
                                strYarnStatus = strYarnStatus + temp1 + "." + temp2 + "." + temp3 + ".剩余纱线：" + (DECIMALKG5 - DECIMALKG6).ToString() + ";";
                                
                            }

                            // The outstanding quantity is demand minus reserved minus issued: 100
                            // - 20 - 50 = 30 in the example, so the entry gets 待料@30kg. At 0 or
                            // below, the entry is kept without that marker.
                            if (DECIMALKG1 - DECIMALKG3 - DECIMALKG5 > 0)
                            {
                                strWEFTINFO = strWEFTINFO + strTemp
                                    + "待料@" + (DECIMALKG1 - DECIMALKG3 - DECIMALKG5).ToString() + "kg;";
                            }
                            else
                            {

                                strWEFTINFO = strWEFTINFO + strTemp + ";";
                            }



                        }

                    }

                    dwABPOS["WFAENDDATE"] = dabpwevedat;
                    strWEFTINFO += "***";
                    strWEFTINFO = strWEFTINFO.Replace(";***", "");
                    strWEFTINFO = strWEFTINFO.Replace("***", "");
                    // If no entry carries 待料, the per-yarn text is dropped and replaced by one
                    // sentence stating that all iWEFTNO colours are in place. Otherwise the count
                    // is put in front of the list, which stays semicolon-separated.
                    if (strWEFTINFO.Contains("待料"))
                    {
                        strWEFTINFO = "共" + iWEFTNO.ToString() + "色纬纱，其中" + strWEFTINFO;
                    }
                    else
                    {
                        strWEFTINFO = "共" + iWEFTNO.ToString() + "色纬纱都已到位。";
                    }
                    dwABPOS["GWEFTINFO"] = strWEFTINFO;
                    Tracer.Verbose(" 纬纱信息", strWEFTINFO);
                    Tracer.Speak(" 纬纱信息" + strWEFTINFO);

                    strYarnStatus += "***";
                    strYarnStatus = strYarnStatus.Replace(";***", "");
                    strYarnStatus = strYarnStatus.Replace("***", "");
                    // Unlike GWEFTINFO, the surplus list is split onto separate lines.
                    strYarnStatus = strYarnStatus.Replace(";", Environment.NewLine);
                    dwABPOS["WEFTYARNSTATUS"] = strYarnStatus;
                    
                    Tracer.Speak(  strYarnStatus);

                    // The merge happens only inside the table branch, so without a returned table
                    // dsRst keeps just its empty GAAUF table.
                    dsRst.Merge(dsABPOS);
                }
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }
        #endregion

        #region  public  DataSet GetABFOLGE(DataRow dwABPOS)
        /// <summary>
        /// 织造厂，布机号
        /// </summary>
        public  DataSet GetABFOLGE(DataRow dwABPOS)
        {
            DataSet dsRst = new DataSet();
            DataSet dsABPOS = new DataSet();
            DataTable dtABPOS = null;


            try
            {
                OracleCommand Command = OracleDB.CreateCommand();
                // An inner join of ABFOLGE and LIEFDAT on the row's own keys, so steps without a
                // matching supplier are not returned. GLOOMNUM is ABFMNRKRS, ABFMLFDNR and ABFMPOS
                // concatenated.
                String sSQL = " SELECT DISTINCT LSLIEFNA,LSNAME1,ABFMNRKRS||ABFMLFDNR||ABFMPOS AS GLOOMNUM,ABFISTARTDAT FROM ABFOLGE F,LIEFDAT L  WHERE ABFMANDANT='00'  AND  ABFAUFKRS=:ABFAUFKRS AND ABFAUFLFD=:ABFAUFLFD AND ABFAUFPOS=:ABFAUFPOS  AND F.ABFLIEFNR=L.LSLIEFNR";


                Command.CommandText = sSQL;

                Command.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                Command.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                Command.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();



                dsABPOS = Connect2Proxy(Command);

                string strTemp = "";
                string strGLOOMS = "";
                string strPRODUCER = "";


                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABFOLGE";

                    //解码

                    byte[] btDec;
                    string sDec;
                    //标志：织造订单日期
                    foreach (DataRow dwTemp in dtABPOS.Rows)
                    {

                        btDec = Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes(dwTemp["LSNAME1"].ToString().Trim());
                        sDec = System.Text.Encoding.GetEncoding("gb2312").GetString(btDec);
                        dwTemp["LSNAME1"] = sDec;

                        strTemp = dwTemp["LSNAME1"].ToString().Trim() + ";";
                        if (!(";" + strPRODUCER).Contains(";" + strTemp) && strTemp != ";")
                        {
                            strPRODUCER += strTemp;
                        }

                        strTemp = dwTemp["GLOOMNUM"].ToString().Trim() + ";";
                        // Loom numbers are kept once each, and the entry 000000 is left out of the
                        // list.
                        if (!strGLOOMS.Contains(strTemp) && strTemp != "000000;")
                        {
                            strGLOOMS += strTemp;
                        }

                        // GSTARTDATE is overwritten for each row, so the last returned row sets
                        // it. The query has no ORDER BY, so which row comes last is not fixed.
                        dwABPOS["GSTARTDATE"] =dwTemp["ABFISTARTDAT"].ToString().Trim();

                    }

                    strPRODUCER += "***";
                    strPRODUCER = strPRODUCER.Replace(";***", "");
                    strPRODUCER = strPRODUCER.Replace("***", "");
                    strPRODUCER = strPRODUCER.Replace(";", Environment.NewLine);
                    dwABPOS["GPRODUCER"] = strPRODUCER;

                    strGLOOMS += "***";
                    strGLOOMS = strGLOOMS.Replace(";***", "");
                    strGLOOMS = strGLOOMS.Replace("***", "");
                    strGLOOMS = strGLOOMS.Replace(";", Environment.NewLine);
                    dwABPOS["GLOOMNUM"] = strGLOOMS;

                    Tracer.Verbose(" 织造厂", strPRODUCER);

                }



                dsRst.Merge(dsABPOS);
            }
            catch (Exception err)
            {
                Tracer.Error(err.StackTrace, err);
            }
            return dsRst;
        }
        #endregion

        /// <summary>
        /// 建立纱线报表的数据
        /// </summary>
        /// <param name="dwABPOS"></param>
        public override void BuildABPOS(DataRow dwABPOS)
        {

            // The lookups work on dwABPOSBP, a detached copy with the same schema and values. The
            // finally block copies everything back to dwABPOS even if a step threw, keeping
            // whatever earlier steps produced.
            DataRow dwABPOSBP = dwABPOS.Table.Clone().NewRow();
            ArrayList listDIOrder = new ArrayList();
            ArrayList listPROrder = new ArrayList();

            dwABPOSBP.ItemArray = dwABPOS.ItemArray;
            DataSet dsRst = new DataSet();

            // ABPOS, a base-class field, becomes the log prefix. For example, ThreadCount 2 and
            // keys A, 000123 and 0001 give 2: A.000123.0001.
            ABPOS = dwABPOSBP["ABPAUFKRS"].ToString() + "." + dwABPOSBP["ABPAUFLFD"].ToString() + "." + dwABPOSBP["ABPAUFPOS"].ToString();
            ABPOS = ThreadCount.ToString() + ": " + ABPOS;
            try
            {
                String strResult = "";
                String strReDyeed = "";
                String strOrders = "";
                // The order matters: GetReservedOrder fills VWORDERNUM before GetSBATCHNO reads
                // it, and GetMATYARNINFO runs last and needs a numeric WFAENDDATE by then. The
                // returned DataSets are discarded; only the fields written into dwABPOSBP are
                // kept.
                GetVKPOS(dwABPOSBP);


                GetFFABRICEINFOByDI(dwABPOSBP);
                //关联订单
                GetReservedOrder(dwABPOSBP, ref listDIOrder, ref listPROrder);


                GetABFOLGE(dwABPOSBP);

                GetSBATCHNO(dwABPOSBP);

                // Passing the copy twice makes it both the key source and the target of the weft
                // summary.
                GetMATYARNINFO(dwABPOSBP, dwABPOSBP);


            }

            catch (Exception err1)
            {
                Tracer.Error(ABPOS + err1.StackTrace, err1);
            }
            finally
            {
                try
                {
                    // Assigning ItemArray copies every column value back, which works because
                    // Clone gave both rows the same columns in the same order. A failure here is
                    // logged separately and does not leave the method.
                    dwABPOS.ItemArray = dwABPOSBP.ItemArray;
                    // The text includes the base ThreadID and the literal markers <-FinishedJobs->
                    // and <-TotalJobs->, which go unchanged to RaiseStatus.
                    String StrStatus = "查询进展:" + "[" + ThreadID.ToString() + "] 完成<-FinishedJobs->/<-TotalJobs->";
                    EventDispatcher.Instance.RaiseStatus(StrStatus, StatusEventType.INFO);
                }
                catch (Exception ex)
                {
                    Tracer.Error(ABPOS +ex.StackTrace, ex);
                }


            }
        }

    }
}
