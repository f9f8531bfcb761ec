/*
 * Builds a planning summary for one sales order position by walking the DI and PR orders reserved
 * for it. GetABPOS loads open sales positions with their production data, re-decodes text columns
 * and derives day counts, order keys and length differences. BuildABPOS works on a copy of one
 * such row. It asks AB05AV95Data for the reserved orders and runs ExploreByWeavingOrder on each,
 * which groups production rows into WVFactory entries held in listWVOrder. It then writes one
 * tablePBOrder row per entry and puts a wastage percentage back into the caller's row.
 */
namespace WPFExcelReport
{
    using ReflectionStudio.Core.Events;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OracleClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;

    public class RP02SUMData : BaseFunction
    {
        public int ThreadCount;
        /// <summary>
        /// Holds one WVFactory per distinct pair of WBOrder and PBFactoryName. BuildABPOS replaces
        /// it with a fresh list on each call, and ExploreByWeavingOrder adds to it or updates it.
        /// </summary>
        public ArrayList listWVOrder = new ArrayList();
        private string OrderNum;
        /// <summary>
        /// Target table for the BuildABPOS output. It is not created here, so the caller must
        /// assign it, with the columns BuildABPOS writes, before that method runs.
        /// </summary>
        public DataTable tablePBOrder;

        public RP02SUMData()
        {
        }

        public RP02SUMData(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
        }

        /// <summary>
        /// Returns a DataSet holding one table named ABPOS. It returns an empty DataSet when the
        /// query yields no table or when any step throws, because errors are logged and swallowed.
        /// </summary>
        public DataSet GetABPOS(DataRow dwABPOS)
        {
            DataSet dReturn = new DataSet();
            DataSet dsABPOS = new DataSet();
            try
            {
                DataTable dtABPOS = null;
                OracleCommand tmpOracleCommand = OracleDB.CreateCommand();
                // Placeholder columns such as FORDERNUM, VKPAUFNUM, ARTICLE, REMAINDAYS and
                // FNVKDIFF are selected as literals, so each row already has slots for the loop
                // below to fill. ABARESQTY multiplies ABASANZSTK by ABASSTKLG, scales the result
                // by 0.001, divides by 0.9144 (metres per yard) and rounds to one decimal. The
                // left joins keep sales positions that have no production order, leaving their
                // ABPOS columns null.
                tmpOracleCommand.CommandText = "SELECT DISTINCT '' AS FORDERNUM,'' AS VKPAUFNUM,'' AS ARTICLE,VKPAUFKRS,VKPAUFLFD, VKPAUFPOS,VKPNEUDAT,VKPAENDDAT,KDKUNDNA,VKPWUTERM,'5' AS REMAINDAYS, VKPMEEH,VKPMENGE1, VKPLIEFTERM, VKPLIEFTERM AS SALESREPLAY,Round(ABASANZSTK*ABASSTKLG*0.001/0.9144,1) AS ABARESQTY,'0' AS FNVKDIFF,VKPRESERV,VKPZUGET,VKPKDARTNR||VKPKDBEZ||VKPKDFARBNR AS STDBATCHNO,'NO' as Encoded,SUBSTR(SDDATEN,2,10) AS VKPPOSTYP,P.ABPAUFKRS, P.ABPAUFLFD,P.ABPAUFPOS,P.ABPART,ABPERLDAT AS FNAENDDATE,P.ABPVAR,P.ABPFARBE,P.ABPBESCHICH,P.ABPRESMGE,P.ABPSOLLMENGE1 AS FPLANLENG, ABPRESSTK, ABPEALFM AS FACTLENG, P.ABPZUGSTK,ABPLIEFDAT AS FNPENDDATE,'0' AS GMETER,'0' AS FMETER " + " FROM VKPOS K" +
" LEFT JOIN SDDAT ON VKPMANDANT = SUBSTR(SDKEY,1,2) " +
" AND VKPPOSTYP = SUBSTR(SDKEY,3,3) AND SDSA = '0253' AND SUBSTR(SDKEY,24,1) = 'V' " + 
" LEFT JOIN ABAUFM A ON A.ABAVKAUFKRS=K.VKPAUFKRS AND A.ABAVKAUFLFD=K.VKPAUFLFD " +
" AND A.ABAVKAUFPOS=K.VKPAUFPOS " +
" LEFT JOIN ABPOS  P ON A.ABAAUFKRS=P.ABPAUFKRS" +
" AND A.ABAAUFLFD=P.ABPAUFLFD " +
" AND A.ABAAUFPOS=P.ABPAUFPOS " +
" LEFT JOIN KDSTAMM ON KDKUNDNR=VKPKUNDNR " +
" WHERE VKPSA<>'AJ' AND VKPERL<>'J' " +
" AND VKPAUFKRS='11' " +
" ORDER BY VKPAUFKRS,VKPAUFLFD,VKPAUFPOS";
                dsABPOS = this.Connect2Proxy(tmpOracleCommand);
                if (dsABPOS.Tables.Count > 0)
                {
                    dtABPOS = dsABPOS.Tables[0];
                    dtABPOS.TableName = "ABPOS";
                    this.SetDefault(dtABPOS);
                    Queue decQueue = new Queue();

                    decQueue.Enqueue("FACTLENG");
                    decQueue.Enqueue("FPLANLENG");
                    decQueue.Enqueue("VKPMENGE1");
                    decQueue.Enqueue("VKPRESERV");
                    decQueue.Enqueue("VKPZUGET");
                    // DivideBy100 runs on these five columns before the loop, so the VKPMENGE1 and
                    // FACTLENG values read below are the ones it leaves.
                    this.DivideBy100(dtABPOS, decQueue);

                    string sDec = "";
                    string VKPWUTERM = "";
                    int year = 0;
                    int month = 0;
                    int day = 0;
                    double VKPMENGE1 = 0.0;
                    double FACTLENG = 0.0;
                    byte[] bytes;
                    foreach (DataRow dataRow in dtABPOS.Rows)
                    {
                        // Each text column is turned back into bytes, one per character, with
                        // ISO-8859-1, and those bytes are decoded as GB2312. Characters that each
                        // held one byte of GB2312 text are thus rejoined into whole characters.
                        // The same step repeats for the four columns below.
                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow["KDKUNDNA"].ToString().Trim());
                        sDec = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow["KDKUNDNA"] = sDec;

                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow["ABPFARBE"].ToString().Trim());
                        sDec = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow["ABPFARBE"] = sDec;

                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow["VKPPOSTYP"].ToString().Trim());
                        sDec = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow["VKPPOSTYP"] = sDec;

                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow["STDBATCHNO"].ToString().Trim());
                        sDec = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow["STDBATCHNO"] = sDec;

                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow["ABPBESCHICH"].ToString().Trim());
                        sDec = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow["ABPBESCHICH"] = sDec;

                        VKPWUTERM = dataRow["VKPWUTERM"].ToString().Trim();

                        // VKPWUTERM is read as yyyyMMdd, and "0" means no date, which leaves
                        // REMAINDAYS at the '5' from the query. Otherwise REMAINDAYS is the floor
                        // of the days from now to midnight of that date, so a date 2.5 days ahead
                        // gives 2 and one 0.5 days past gives -1. A non-zero value shorter than
                        // eight characters throws and ends the whole method through the catch.
                        if (VKPWUTERM != "0")
                        {
                            year = Convert.ToInt16(VKPWUTERM.Substring(0, 4));
                            month = Convert.ToInt16(VKPWUTERM.Substring(4, 2));
                            day = Convert.ToInt16(VKPWUTERM.Substring(6, 2));
                            DateTime time = new DateTime(year, month, day);
                            dataRow["REMAINDAYS"] = Math.Floor(time.Subtract(DateTime.Now).TotalDays).ToString();
                        }

                        VKPMENGE1 = Convert.ToDouble(dataRow["VKPMENGE1"].ToString());
                        FACTLENG = Convert.ToDouble(dataRow["FACTLENG"].ToString());
                        // FNVKDIFF is set only when an actual length exists. It converts FACTLENG
                        // to yards and subtracts the ordered quantity, e.g. 914.4 / 0.9144 - 950 =
                        // 50. Rows with no length keep the '0' from the query.
                        if (FACTLENG > 0.0)
                        {
                            dataRow["FNVKDIFF"] = (FACTLENG / 0.9144) - VKPMENGE1;
                        }
                        // Keys are joined with '-' without padding, so parts 11, 123 and 1 give
                        // 11-123-1. ARTICLE uses the ABPFARBE value already re-decoded above.
                        dataRow["FORDERNUM"] = dataRow["ABPAUFKRS"].ToString() + "-" + dataRow["ABPAUFLFD"].ToString() + "-" + dataRow["ABPAUFPOS"].ToString();
                        dataRow["VKPAUFNUM"] = dataRow["VKPAUFKRS"].ToString() + "-" + dataRow["VKPAUFLFD"].ToString() + "-" + dataRow["VKPAUFPOS"].ToString();
                        dataRow["ARTICLE"] = dataRow["ABPART"].ToString().Trim() + "-" + dataRow["ABPFARBE"].ToString().Trim() + "-" + dataRow["ABPVAR"].ToString().Trim();
                    }
                    // The loaded DataSet is merged into the returned one only after every row has
                    // been processed, so a failure on any row returns an empty DataSet.
                    dReturn.Merge(dsABPOS);
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception.StackTrace, exception);
            }
            return dReturn;
        }

        /// <summary>
        /// Groups the production rows found for one order number into WVFactory entries in
        /// listWVOrder. It also raises dwABPOS["WFAENDDATE"] to the latest ZUNEUDAT returned for
        /// those rows. The order query result stays in setResult. Any exception is logged, and the
        /// WFAENDDATE write-back is then skipped.
        /// </summary>
        public void ExploreByWeavingOrder(DataRow dwUIABPOS, DataRow dwABPOS, string OrderNum, ref ArrayList listDIOrder, ref ArrayList listPROrder)
        {
            try
            {
                AB55AV95Data func55 = new AB55AV95Data();
                func55.proxy = this.proxy;
                func55.OracleDB = this.OracleDB;
                // OrderNum is sliced by fixed position into characters 0-1, 3-8 and 10-12, so
                // "11-000123-001" yields 11, 000123 and 001, and a shorter string throws. The same
                // parts go into both the ABP and WB key fields, and ABPART is cleared before the
                // query.
                dwUIABPOS["ABPAUFKRS"] = OrderNum.Substring(0, 2);
                dwUIABPOS["ABPAUFLFD"] = OrderNum.Substring(3, 6);
                dwUIABPOS["ABPAUFPOS"] = OrderNum.Substring(10, 3);

                dwUIABPOS["WBAUFKRS"] = OrderNum.Substring(0, 2);
                dwUIABPOS["WBAUFLFD"] = OrderNum.Substring(3, 6);
                dwUIABPOS["WBAUFPOS"] = OrderNum.Substring(10, 3);
                
                dwUIABPOS["ABPART"] = "";

                this.setResult = func55.GetABPOS(dwUIABPOS);

                double ZUNEUDAT = 0.0;
                double WFAENDDATE = Convert.ToDouble(dwABPOS["WFAENDDATE"].ToString());

                string pbOrder = "";
                string op = "";
                WVFactory wvOrder = null;

                string wbOrder = "";
                string currFactoryName = "";

                foreach (DataRow dr in this.setResult.Tables["ABPOS"].Rows)
                {
                    op = dr["ABPAUFART"].ToString().Trim();
                    currFactoryName = dr["WPRODUCER"].ToString().Trim();
                    string ABPERLKZ = dr["ABPERLKZ"].ToString();
                    string ABFISTARTDAT = dr["ABFISTARTDAT"].ToString().Trim();
                    string ABFIENDDAT = dr["ABFIENDDAT"].ToString().Trim();

                    // By default an entry is keyed by the order being explored. PR rows are
                    // instead keyed by their own WB order fields.
                    wbOrder = OrderNum;

                    if (op == "PR")
                    {
                        wbOrder = dr["WBAUFKRS"].ToString() + "-" + dr["WBAUFLFD"].ToString() + "-" + dr["WBAUFPOS"].ToString();
                    }

                    // Entries are unique per WBOrder and producer, and an existing entry is
                    // reused; if several match, the loop keeps the last. New entries take their
                    // sales-level fields from dwABPOS.
                    IEnumerable<WVFactory> DIExistList = this.listWVOrder.Cast<WVFactory>().Where(DIExist => DIExist.WBOrder == wbOrder && DIExist.PBFactoryName == currFactoryName);
                    if (DIExistList.Count() == 0)
                    {
                        wvOrder = new WVFactory(wbOrder, currFactoryName);
                        wvOrder.PBFactoryName = currFactoryName;
                        wvOrder.VKPAUFNUM = dwABPOS["VKPAUFNUM"].ToString();
                        wvOrder.KDKUNDNA = dwABPOS["KDKUNDNA"].ToString();
                        wvOrder.VKPWUTERM = dwABPOS["VKPWUTERM"].ToString();
                        wvOrder.STDBATCHNO = dwABPOS["STDBATCHNO"].ToString();
                        wvOrder.ARTICLE = dwABPOS["ARTICLE"].ToString();
                        wvOrder.SBEAMLENG = dwABPOS["SBEAMLENG"].ToString();
                        wvOrder.WEFTYARNSTATUS = dwABPOS["WEFTYARNSTATUS"].ToString();
                        wvOrder.SBEAMNO = dwABPOS["SBEAMNO"].ToString();
                        this.listWVOrder.Add(wvOrder);
                    }
                    else
                    {
                        foreach (WVFactory factory in DIExistList)
                        {
                            wvOrder = factory;
                        }
                    }

                    // A DI row records its producer as the entry's WBFactoryName and copies its
                    // ABPSOLLMENGE1 into GREIGEPLANLENGTH on dwABPOS.
                    if (op == "DI")
                    {
                        if (wvOrder != null)
                        {
                            wvOrder.WBFactoryName = currFactoryName;
                        }

                        dwABPOS["GREIGEPLANLENGTH"] = dr["ABPSOLLMENGE1"];
                    }

                    // PR rows adjust the counters independently. ABPERLKZ "J" adds to PBFinished,
                    // and a single blank adds to PBPlan. A non-zero start date moves one from
                    // PBPlan to PBRunning, and a non-zero end date takes one from PBRunning. A
                    // blank-status row with both dates set therefore nets 0 on both PBPlan and
                    // PBRunning.
                    if (op == "PR")
                    {
                        if (ABPERLKZ == "J")
                        {
                            wvOrder.PBFinished++;
                        }

                        if (ABPERLKZ == " ")
                        {
                            wvOrder.PBPlan++;
                        }

                        if (ABFISTARTDAT != "0")
                        {
                            wvOrder.PBRunning++;
                            wvOrder.PBPlan--;
                        }

                        if (ABFIENDDAT != "0")
                        {
                            wvOrder.PBRunning--;
                        }
                    }

                    // The material lookup runs once per production row. WFAENDDATE keeps the
                    // largest ZUNEUDAT, compared as numbers, starting from the value already in
                    // dwABPOS.
                    DataSet set = func55.GetMATYARNINFO(dwUIABPOS, dwABPOS);
                    foreach (DataRow dr2 in set.Tables["GAAUF"].Rows)
                    {
                        ZUNEUDAT = Convert.ToDouble(dr2["ZUNEUDAT"].ToString());
                        if (WFAENDDATE < ZUNEUDAT)
                        {
                            WFAENDDATE = ZUNEUDAT;
                        }
                    }

                    // WEFTYARNSTATUS is copied again after the lookup, which receives dwABPOS, so
                    // the entry carries that row's value as it stands at this point.
                    wvOrder.WEFTYARNSTATUS = dwABPOS["WEFTYARNSTATUS"].ToString();
                }
                dwABPOS["WFAENDDATE"] = WFAENDDATE;
            }
            catch (Exception exception)
            {
                Tracer.Error(exception.StackTrace, exception);
            }
        }

        public void AddNewRow()
        {
            try
            {
            }
            catch (Exception exception)
            {
                Tracer.Error(exception.StackTrace, exception);
            }
        }

        /// <summary>
        /// Fills listWVOrder for one sales row and turns it into tablePBOrder rows. The work
        /// happens on drABPOS, a detached copy with the same schema. dwABPOS is overwritten from
        /// that copy only in the finally block, so even a failed exploration writes back whatever
        /// was gathered. dwUIABPOS is a blank detached row reused as the query input for every
        /// order.
        /// </summary>
        public override void BuildABPOS(DataRow dwABPOS)
        {
            base.BuildABPOS(dwABPOS);
            DataRow dwUIABPOS = dwABPOS.Table.Clone().NewRow();
            DataRow drABPOS = dwABPOS.Table.Clone().NewRow();
            drABPOS.ItemArray = dwABPOS.ItemArray;
            // ABPOS joins the three key parts with '.', and it also names this object and prefixes
            // the error logs below.
            this.ABPOS = drABPOS["ABPAUFKRS"].ToString() + "." + drABPOS["ABPAUFLFD"].ToString() + "." + drABPOS["ABPAUFPOS"].ToString();
            this.Name = this.ABPOS;
            Tracer.Verbose(this.ThreadID.ToString(), "查询开始:[" + this.ThreadID.ToString() + "] :" + this.ABPOS);
            try
            {
                AB55AV95Data func55 = new AB55AV95Data();
                func55.proxy = this.proxy;
                func55.OracleDB = this.OracleDB;
                AB05AV95Data func05 = new AB05AV95Data();
                // A new list is handed to func05 so GetReservedOrder can add entries to it, and
                // the list is read back afterwards. GetReservedOrder also fills the DI and PR
                // order lists through ref.
                listWVOrder = new ArrayList();
                func05.proxy = this.proxy;
                func05.OracleDB = this.OracleDB;
                func05.listWVOrder = listWVOrder;
                ArrayList listDIOrder = new ArrayList();
                ArrayList listPROrder = new ArrayList();
                DataSet ExploreOrderResult = func05.GetReservedOrder(drABPOS, ref listDIOrder, ref listPROrder,"");
                this.listWVOrder = func05.listWVOrder;

                // PR orders are explored first. DI orders are then explored, and each is also
                // passed to func55.GetReservedOrder, whose results are merged into ExploreOrder.
                foreach (string wbOrder in listPROrder)
                {
                    this.ExploreByWeavingOrder(dwUIABPOS, drABPOS, wbOrder, ref listDIOrder, ref listPROrder);
                }

                DataSet ExploreOrderResult01 = new DataSet();
                DataSet ExploreOrder = new DataSet();
                foreach (string OrderNum in listDIOrder)
                {
                    this.ExploreByWeavingOrder(dwUIABPOS, drABPOS, OrderNum, ref listDIOrder, ref listPROrder);

                    ExploreOrderResult01 = func55.GetReservedOrder(drABPOS, ref listDIOrder, ref listPROrder, OrderNum);
                    ExploreOrder.Merge(ExploreOrderResult01);
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(this.ABPOS + exception.StackTrace, exception);
            }
            finally
            {
                try
                {
                    // Each WVFactory becomes one tablePBOrder row. This runs in finally, so
                    // entries gathered before an exception are still written.
                    foreach (WVFactory factory in this.listWVOrder)
                    {
                        DataRow drPBOrder = this.tablePBOrder.NewRow();
                        drPBOrder["VKPAUFNUM"] = factory.VKPAUFNUM;
                        drPBOrder["KDKUNDNA"] = factory.KDKUNDNA;
                        drPBOrder["VKPWUTERM"] = factory.VKPWUTERM;
                        drPBOrder["STDBATCHNO"] = factory.STDBATCHNO;
                        drPBOrder["ARTICLE"] = factory.ARTICLE;
                        drPBOrder["SBEAMLENG"] = factory.SBEAMLENG;
                        drPBOrder["SBEAMNO"] = factory.SBEAMNO;
                        drPBOrder["WEFTYARNSTATUS"] = factory.WEFTYARNSTATUS;
                        drPBOrder["WBOrder"] = factory.WBOrder;
                        drPBOrder["WBFactoryName"] = factory.WBFactoryName;
                        drPBOrder["PBFactoryName"] = factory.PBFactoryName;
                        drPBOrder["PBRunning"] = factory.PBRunning;
                        drPBOrder["PBFinished"] = factory.PBFinished;
                        drPBOrder["PBWaiting"] = factory.PBWaiting;
                        drPBOrder["PBPlan"] = factory.PBPlan;
                        this.tablePBOrder.Rows.Add(drPBOrder);
                    }
                    // FGWASTAGE is GMETER as a percentage of FMETER, rounded to two places: 12 and
                    // 400 give 3.00. An FMETER of zero or less leaves 0.
                    decimal GMETER = Convert.ToDecimal(drABPOS["GMETER"].ToString());
                    decimal FMETER = Convert.ToDecimal(drABPOS["FMETER"].ToString());
                    decimal FGWASTAGE = 0M;
                    if (FMETER > 0M)
                    {
                        FGWASTAGE = Math.Round(100M * GMETER / FMETER, 2);
                    }
                    drABPOS["FGWASTAGE"] = FGWASTAGE;
                    // Copying drABPOS back puts all values, including WFAENDDATE and FGWASTAGE,
                    // into the caller's row. A row whose GWBORDER is blank is then deleted, which
                    // marks it Deleted, or removes it if it was only Added.
                    dwABPOS.ItemArray = drABPOS.ItemArray;
                    if (dwABPOS["GWBORDER"].ToString().Trim() == "")
                    {
                        dwABPOS.Delete();
                    }
                    // The FinishedJob status is raised even when the exploration above failed, but
                    // not if this block throws first.
                    string status = "查询进展:[" + this.ThreadID.ToString() + "] 完成<-FinishedJobs->/<-TotalJobs->";
                    EventDispatcher.Instance.RaiseStatus(status, StatusEventType.FinishedJob);
                }
                catch (Exception exception)
                {
                    Tracer.Error(this.ABPOS + exception.StackTrace, exception);
                }
            }
        }
    }
}
