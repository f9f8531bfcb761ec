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
    using System.Windows.Controls;
    using System.Windows.Markup.Localizer;

    public class RP02SUMData : BaseFunction
    {
        public int ThreadCount;
        public ArrayList listWVOrder = new ArrayList();
        private string OrderNum;
        public DataTable tablePBOrder;

        public RP02SUMData()
        {
        }

        public RP02SUMData(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
        }

        public DataSet GetABPOS(DataRow dwABPOS)
        {
            DataSet set = new DataSet();
            DataSet set2 = new DataSet();
            DataSet set3 = new DataSet();
            DataSet dataSet = new DataSet();
            try
            {
                DataTable table = null;
                OracleCommand tmpOracleCommand = OracleDB.CreateCommand();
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
                set2 = this.Connect2Proxy(tmpOracleCommand);
                if (set2.Tables.Count > 0)
                {
                    table = set2.Tables[0];
                    table.TableName = "ABPOS";
                    this.SetDefault(table);
                    Queue decQueue = new Queue();

                    decQueue.Enqueue("FACTLENG");
                    decQueue.Enqueue("FPLANLENG");
                    decQueue.Enqueue("VKPMENGE1");
                    decQueue.Enqueue("VKPRESERV");
                    decQueue.Enqueue("VKPZUGET");
                    this.DivideBy100(table, decQueue);

                    string str4 = "";
                    decimal num6 = 0M;
                    decimal num8 = 0M;
                    string str5 = "";
                    string str6 = "";
                    string str7 = "";
                    int num = 0;
                    int num2 = 0;
                    int num3 = 0;
                    string str10 = "";
                    double num4 = 0.0;
                    double num5 = 0.0;
                    double num7 = 0.0;
                    byte[] bytes;
                    foreach (DataRow dataRow in table.Rows)
                    {
                        str10 = "KDKUNDNA";
                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow[str10].ToString().Trim());
                        str4 = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow[str10] = str4;

                        str10 = "ABPFARBE";
                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow[str10].ToString().Trim());
                        str4 = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow[str10] = str4;

                        str10 = "VKPPOSTYP";
                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow[str10].ToString().Trim());
                        str4 = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow[str10] = str4;

                        str10 = "STDBATCHNO";
                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow[str10].ToString().Trim());
                        str4 = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow[str10] = str4;

                        bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(dataRow["ABPBESCHICH"].ToString().Trim());
                        str4 = Encoding.GetEncoding("gb2312").GetString(bytes);
                        dataRow["ABPBESCHICH"] = str4;

                        str7 = dataRow["VKPWUTERM"].ToString().Trim();

                        if (str7 != "0")
                        {
                            num = Convert.ToInt16(str7.Substring(0, 4));
                            num2 = Convert.ToInt16(str7.Substring(4, 2));
                            num3 = Convert.ToInt16(str7.Substring(6, 2));
                            DateTime time = new DateTime(num, num2, num3);
                            dataRow["REMAINDAYS"] = Math.Floor(time.Subtract(DateTime.Now).TotalDays).ToString();
                        }

                        num4 = Convert.ToDouble(dataRow["VKPMENGE1"].ToString());
                        num5 = Convert.ToDouble(dataRow["FACTLENG"].ToString());
                        if (num5 > 0.0)
                        {
                            dataRow["FNVKDIFF"] = (num5 / 0.9144) - num4;
                        }
                        DataRow row = dataRow;
                        string str11 = "FORDERNUM";
                        string[] strArray1 = new string[] { dataRow["ABPAUFKRS"].ToString(), "-", dataRow["ABPAUFLFD"].ToString(), "-", dataRow["ABPAUFPOS"].ToString(), };
                        row[str11] = string.Concat(strArray1);
                        DataRow row2 = dataRow;
                        string str12 = "VKPAUFNUM";
                        strArray1 = new string[] { dataRow["VKPAUFKRS"].ToString(), "-", dataRow["VKPAUFLFD"].ToString(), "-", dataRow["VKPAUFPOS"].ToString(), };
                        row2[str12] = string.Concat(strArray1);
                        DataRow row3 = dataRow;
                        string str13 = "ARTICLE";
                        strArray1 = new string[] { dataRow["ABPART"].ToString().Trim(), "-", dataRow["ABPFARBE"].ToString().Trim(), "-", dataRow["ABPVAR"].ToString().Trim() };
                        row3[str13] = string.Concat(strArray1);
                    }
                    set.Merge(set2);
                }
            }
            catch (Exception exception)
            {
                Tracer.Error(exception.StackTrace, exception);
            }
            return set;
        }

        public void ExploreByWeavingOrder(DataRow dwUIABPOS, DataRow dwABPOS, string OrderNum, ref ArrayList listDIOrder, ref ArrayList listPROrder)
        {
            try
            {
                BaseFunction function = new AB55AV95Data();
                function.proxy = this.proxy;
                function.OracleDB = this.OracleDB;
                dwUIABPOS["ABPAUFKRS"] = OrderNum.Substring(0, 2);
                dwUIABPOS["ABPAUFLFD"] = OrderNum.Substring(3, 6);
                dwUIABPOS["ABPAUFPOS"] = OrderNum.Substring(10, 3);

                dwUIABPOS["WBAUFKRS"] = OrderNum.Substring(0, 2);
                dwUIABPOS["WBAUFLFD"] = OrderNum.Substring(3, 6);
                dwUIABPOS["WBAUFPOS"] = OrderNum.Substring(10, 3);
                
                dwUIABPOS["ABPART"] = "";

                this.setResult = ((AB55AV95Data)function).GetABPOS(dwUIABPOS);

                double num = 0.0;
                double num2 = 0.0;
                double num3 = 0.0;
                num2 = Convert.ToDouble(dwABPOS["WFAENDDATE"].ToString());

                string pbOrder = "";
                string op = "";
                WVFactory wvOrder = null;

                string wbOrder = "";
                string currFactoryName = "";

                foreach (DataRow dr in this.setResult.Tables["ABPOS"].Rows)
                {
                    op = dr["ABPAUFART"].ToString().Trim();
                    currFactoryName = dr["WPRODUCER"].ToString().Trim();
                    string str2 = dr["ABPERLKZ"].ToString();
                    string str3 = dr["ABFKENNUNG"].ToString().Trim();
                    string str4 = dr["ABFISTARTDAT"].ToString().Trim();
                    string str5 = dr["ABFIENDDAT"].ToString().Trim();

                    wbOrder = OrderNum;

                    if (op == "PR")
                    {
                        wbOrder = dr["WBAUFKRS"].ToString() + "-" + dr["WBAUFLFD"].ToString() + "-" + dr["WBAUFPOS"].ToString();
                    }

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
                        foreach (WVFactory fackto3 in DIExistList)
                        {
                            wvOrder = fackto3;
                        }
                    }

                    if (op == "DI")
                    {
                        if (wvOrder != null)
                        {
                            wvOrder.WBFactoryName = currFactoryName;
                        }

                        dwABPOS["GREIGEPLANLENGTH"] = dr["ABPSOLLMENGE1"];
                    }

                    if (op == "PR")
                    {
                        if (str2 == "J")
                        {
                            wvOrder.PBFinished++;
                        }

                        if (str2 == " ")
                        {
                            wvOrder.PBPlan++;
                        }

                        if (str4 != "0")
                        {
                            wvOrder.PBRunning++;
                            wvOrder.PBPlan--;
                        }

                        if (str5 != "0")
                        {
                            wvOrder.PBRunning--;
                        }
                    }

                    DataSet set = ((AB55AV95Data)function).GetMATYARNINFO(dwUIABPOS, dwABPOS);
                    foreach (DataRow dr2 in set.Tables["GAAUF"].Rows)
                    {
                        num = Convert.ToDouble(dr2["ZUNEUDAT"].ToString());
                        if (num2 < num)
                        {
                            num2 = num;
                        }
                    }

                    wvOrder.WEFTYARNSTATUS = dwABPOS["WEFTYARNSTATUS"].ToString();
                }
                dwABPOS["WFAENDDATE"] = num2;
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

        public override void BuildABPOS(DataRow dwABPOS)
        {
            base.BuildABPOS(dwABPOS);
            DataRow dwUIABPOS = dwABPOS.Table.Clone().NewRow();
            DataRow drABPOS = dwABPOS.Table.Clone().NewRow();
            drABPOS.ItemArray = dwABPOS.ItemArray;
            DataSet set = new DataSet();
            this.ABPOS = drABPOS["ABPAUFKRS"].ToString() + "." + drABPOS["ABPAUFLFD"].ToString() + "." + drABPOS["ABPAUFPOS"].ToString();
            this.Name = this.ABPOS;
            double num = 0.0;
            double num2 = 0.0;
            Tracer.Verbose(this.ThreadID.ToString(), "查询开始:[" + this.ThreadID.ToString() + "] :" + this.ABPOS);
            try
            {
                AB55AV95Data func55 = new AB55AV95Data();
                func55.proxy = this.proxy;
                func55.OracleDB = this.OracleDB;
                AB05AV95Data func05 = new AB05AV95Data();
                listWVOrder = new ArrayList();
                func05.proxy = this.proxy;
                func05.OracleDB = this.OracleDB;
                func05.listWVOrder = listWVOrder;
                ArrayList listDIOrder = new ArrayList();
                ArrayList listPROrder = new ArrayList();
                DataSet ExploreOrderResult = func05.GetReservedOrder(drABPOS, ref listDIOrder, ref listPROrder,"");
                this.listWVOrder = func05.listWVOrder;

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
                    DataRow row2 = this.tablePBOrder.NewRow();
                    foreach (WVFactory fackto2 in this.listWVOrder)
                    {
                        row2 = this.tablePBOrder.NewRow();
                        row2["VKPAUFNUM"] = fackto2.VKPAUFNUM;
                        row2["KDKUNDNA"] = fackto2.KDKUNDNA;
                        row2["VKPWUTERM"] = fackto2.VKPWUTERM;
                        row2["STDBATCHNO"] = fackto2.STDBATCHNO;
                        row2["ARTICLE"] = fackto2.ARTICLE;
                        row2["SBEAMLENG"] = fackto2.SBEAMLENG;
                        row2["SBEAMNO"] = fackto2.SBEAMNO;
                        row2["WEFTYARNSTATUS"] = fackto2.WEFTYARNSTATUS;
                        row2["WBOrder"] = fackto2.WBOrder;
                        row2["WBFactoryName"] = fackto2.WBFactoryName;
                        row2["PBFactoryName"] = fackto2.PBFactoryName;
                        row2["PBRunning"] = fackto2.PBRunning;
                        row2["PBFinished"] = fackto2.PBFinished;
                        row2["PBWaiting"] = fackto2.PBWaiting;
                        row2["PBPlan"] = fackto2.PBPlan;
                        this.tablePBOrder.Rows.Add(row2);
                    }
                    decimal num3 = Convert.ToDecimal(drABPOS["GMETER"].ToString());
                    decimal num4 = Convert.ToDecimal(drABPOS["FMETER"].ToString());
                    decimal num5 = 0M;
                    if (num4 > 0M)
                    {
                        num5 = Math.Round(100M * num3 / num4, 2);
                    }
                    drABPOS["FGWASTAGE"] = num5;
                    dwABPOS.ItemArray = drABPOS.ItemArray;
                    if (dwABPOS["GWBORDER"].ToString().Trim() == "")
                    {
                        dwABPOS.Delete();
                    }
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
