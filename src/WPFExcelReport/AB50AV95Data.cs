/*
 * Queries Oracle for order positions and fills one position row with text summaries for a report.
 * GetABPOS returns the positions that match a filter row. BuildABPOS then copies a single row,
 * runs three private lookups on the copy and writes the copy back. The lookups add the dye-yarn
 * suppliers, weft/warp yarn usage with their suppliers, and raw-yarn material status as columns
 * YPRODUCER, YARNUSAGE, GPRODUCER, SPRODUCER and GWARPYARNINFO. Each query method runs its command
 * through Connect2Proxy, logs any exception and returns whatever DataSet it had built, which is
 * empty if the failure came before the merge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;



using System.Data;
using System.Data.OracleClient;
using ReflectionStudio.Core.Events; 


namespace WPFExcelReport
{
    public class AB50AV95Data : BaseFunction
    {
        /// <summary>
        /// Used only as the prefix of the ABPOS trace label that BuildABPOS builds; nothing shown
        /// here changes it.
        /// </summary>
        public int ThreadCount = 0;

        public AB50AV95Data() { }

        public AB50AV95Data(Dictionary<string, object> DicGlobalPara):base(DicGlobalPara){}

        public AB50AV95Data(OracleConnection _OracleDB, IntexReptServBLClient _proxy):base(_OracleDB, _proxy, @"        "){}

        /// <summary>
        /// Closes the connection only when the garbage collector finalizes this object, so when it
        /// closes is not under the caller's control.
        /// </summary>
        ~AB50AV95Data(){ if (OracleDB != null) OracleDB.Close(); }

 

       /// <summary>
       /// Returns the positions for client '00' whose ABPERLKZ equals the filter row's value and
       /// whose three order-key parts and article contain the filter strings. An empty filter
       /// string reduces its pattern to '%%'. GAART, GAVAR and GAFARBE come back as the literal
       /// '#'. HLTNUM comes from a left join on GSDAT, so it is null when there is no matching
       /// article and variant.
       /// </summary>
       public DataSet GetABPOS(DataRow dwABPOS)
        {
            DataSet dsRESULT = new DataSet();
            DataSet dsQUERY = new DataSet();
            DataTable dtQUERY = null;

            try
            {
                OracleCommand ocdQUERY = OracleDB.CreateCommand();
                string sABPAUFKRS = dwABPOS["ABPAUFKRS"].ToString();
                string sABPAUFLFD = dwABPOS["ABPAUFLFD"].ToString();
                string sABPAUFPOS = dwABPOS["ABPAUFPOS"].ToString();
                string sABPART = dwABPOS["ABPART"].ToString();
               ocdQUERY.CommandText =
                    @"SELECT P.ABPAUFKRS,P.ABPAUFLFD,P.ABPAUFPOS,P.ABPART, P.ABPVAR, P.ABPFARBE, '#' AS GAART,'#' AS GAVAR,'#' AS GAFARBE,P.ABPSOLLMENGE1,P.ABPSOLLMENGE5,  P.ABPSOLLMENGE8,P.ABPLIEFDAT,P.ABPSTARTDAT,B.GSAGARNNR AS HLTNUM,P.ABPERLKZ,P.ABPERLDAT FROM ABPOS P LEFT JOIN GSDAT B  ON P.ABPMANDANT = B.GSMANDANT AND P.ABPART = B.GSART AND P.ABPVAR = B.GSVAR  WHERE P.ABPMANDANT='00' AND ABPERLKZ=:ABPERLKZ AND ABPAUFKRS LIKE '%' || :ABPAUFKRS || '%' AND ABPAUFLFD LIKE '%' || :ABPAUFLFD || '%' AND ABPAUFPOS LIKE '%' || :ABPAUFPOS || '%' AND ABPART LIKE '%' || :ABPART || '%'  ORDER BY  1,2,3";

                // Unlike the other four filters, this one is an exact match.
                ocdQUERY.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                ocdQUERY.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = sABPAUFKRS;
                ocdQUERY.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = sABPAUFLFD;
                ocdQUERY.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = sABPAUFPOS;
                ocdQUERY.Parameters.Add("ABPART", OracleType.NVarChar).Value = sABPART;
                dsQUERY = this.Connect2Proxy(ocdQUERY);
                if (dsQUERY.Tables.Count > 0)
                {
                    dtQUERY=dsQUERY.Tables[0];
                    // The table is renamed so that callers can find it by name after it is merged
                    // into the result set.
                    dtQUERY.TableName = "ABPOS";

                    //对明细进行处理
                    Queue DivBy100 = new Queue();
                    // ABPSOLLMENGE5 is the only column queued, so only it is passed to
                    // DivideBy100.
                    DivBy100.Enqueue("ABPSOLLMENGE5");//除以100
                    DivideBy100(dtQUERY, DivBy100);

                    //数据处理

                    //ISO-8859-1 byte 转成gb2312 string
                    byte[] bytes;
                    string value;
                    foreach (DataRow dr in dtQUERY.Rows)
                    {
                        // The text's characters are turned back into bytes as ISO-8859-1, one byte
                        // per character. Those bytes are then read as GB2312, so each two-byte
                        // Chinese character is rebuilt from two Latin-1 characters. The value is
                        // trimmed before the conversion.
                        bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["ABPFARBE"].ToString().Trim());
                        value = System.Text.Encoding.GetEncoding("gb2312").GetString(bytes);
                        dr["ABPFARBE"] = value;
                   }
                    
                    dsRESULT.Merge(dsQUERY);
                }
 
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            return dsRESULT;
        }

       //获取纱线用途
       private DataSet GetYARNUSAGE(DataRow dwABPOS)
       {
           DataSet dsRESULT = new DataSet();
           DataSet dsQUERY = new DataSet();

           DataTable dtQUERY = null;

           try
           {
               OracleCommand ocdQUERY = OracleDB.CreateCommand();

               ocdQUERY.CommandText =@"SELECT DISTINCT P.ABPAUFKRS||P.ABPAUFLFD||P.ABPAUFPOS AS YUORDER,P.ABPAUFART AS YUORDERTYPE,ABARESMG AS MUQUANTITY,LSLIEFNA,LSNAME1 AS TPRODUCER  FROM ABAUFM M LEFT JOIN ABPOS P ON P.ABPAUFKRS=M.ABAVKAUFKRS AND P.ABPAUFLFD=M.ABAVKAUFLFD AND P.ABPAUFPOS=M.ABAVKAUFPOS LEFT JOIN ABFOLGE F ON  P.ABPAUFKRS=ABFAUFKRS AND P.ABPAUFLFD= ABFAUFLFD AND P.ABPAUFPOS=F.ABFAUFPOS JOIN LIEFDAT L ON  F.ABFLIEFNR=L.LSLIEFNR AND F.ABFMANDANT =L.LSMANDANT  WHERE  M.ABAAPOS>'0001' AND P.ABPAUFART in('DI','PR','VW')   AND M.ABAAUFKRS=:ABPAUFKRS AND M.ABAAUFLFD=:ABPAUFLFD AND M.ABAAUFPOS=:ABPAUFPOS";
               ocdQUERY.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
               ocdQUERY.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
               ocdQUERY.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

               dsQUERY = this.Connect2Proxy(ocdQUERY);
               
               if (dsQUERY.Tables.Count > 0)
               {
                   dtQUERY = dsQUERY.Tables[0];
                   dtQUERY.TableName = "ABFOLGE";

                   //对明细进行处理
                   Queue queueFields = new Queue();
                   // MUQUANTITY is scaled with DivideBy1000 before it is turned into text below.
                   queueFields.Enqueue("MUQUANTITY");//除以1000
                   DivideBy1000(dtQUERY, queueFields);

                   //数据处理

                   //编码转换
                   byte[] bytes;
                   string value;


                   string sYARNUSAGE = "";
                   string sYarnUsageLine = "";
                   string sGPRODUCER = "";
                   string sSPODUCER = "";

                   foreach (DataRow dr in dtQUERY.Rows)
                   {
                       //ISO-8859-1 byte 转成gb2312 string
                       bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["TPRODUCER"].ToString().Trim());
                       value = System.Text.Encoding.GetEncoding("gb2312").GetString(bytes);
                       dr["TPRODUCER"] = value;

                       sYarnUsageLine = dr["YUORDERTYPE"].ToString().Trim();
                       // PR and DI rows count as weft yarn (纬纱), and their suppliers are gathered
                       // into sGPRODUCER.
                       if (sYarnUsageLine == "PR" || sYarnUsageLine == "DI")
                       {
                           sYarnUsageLine = dr["MUQUANTITY"].ToString().Trim();
                           sYARNUSAGE += "纬纱:" + sYarnUsageLine + ";";
                           sYarnUsageLine = dr["TPRODUCER"].ToString().Trim() + ";";
                           // A supplier is added only if ";" plus the list does not already
                           // contain ";name;", and blank names are skipped. For example, with the
                           // list "A;B;" the candidate "B;" is found inside ";A;B;" and is not
                           // added again.
                           if (!(";" + sGPRODUCER).Contains(";" + sYarnUsageLine) && sYarnUsageLine !=";" )
                               sGPRODUCER += sYarnUsageLine;

                        }    
                       // For a PR or DI row the variable already holds supplier text plus ';'
                       // here, which never equals "VW". So only VW rows reach this branch, and
                       // they count as warp yarn (经纱) with suppliers in sSPRODUCER.
                       if (sYarnUsageLine == "VW")
                       {
                           sYarnUsageLine = dr["MUQUANTITY"].ToString().Trim();
                           sYARNUSAGE += "经纱:" + sYarnUsageLine + ";";
                                    sYarnUsageLine = dr["TPRODUCER"].ToString().Trim() + ";";
                           if( !(";" + sSPODUCER).Contains(";" + sYarnUsageLine) && sYarnUsageLine !=";" )
                               sSPODUCER += sYarnUsageLine;

                       }

                   }
                   // Trims the trailing separator. Adding "***" turns a final ';' into ";***",
                   // which is removed; a bare "***" is removed when there was no trailing ';'. The
                   // remaining ';' become line breaks. For example, "纬纱:1.5;经纱:2;" becomes two
                   // lines, and an empty string stays empty.
                   sYARNUSAGE += "***";
                   sYARNUSAGE = sYARNUSAGE.Replace(";***", "");
                   sYARNUSAGE = sYARNUSAGE.Replace("***", "");
                   sYARNUSAGE = sYARNUSAGE.Replace(";", System.Environment.NewLine);
                   // Writes into the row that was passed in. BuildABPOS passes its private copy,
                   // not the list's row.
                   dwABPOS["YARNUSAGE"] = sYARNUSAGE;
                   // ABPOS is the label BuildABPOS set before calling this method, so the trace
                   // shows which position and thread the text belongs to.
                   Tracer.Verbose(ABPOS+" 纱线用途", sYARNUSAGE);


                   sSPODUCER += "***";
                   sSPODUCER = sSPODUCER.Replace(";***", "");
                   sSPODUCER = sSPODUCER.Replace("***", "");
                   sSPODUCER = sSPODUCER.Replace(";", System.Environment.NewLine);
                   dwABPOS["SPRODUCER"] = sSPODUCER;
                   

                   sGPRODUCER += "***";
                   sGPRODUCER = sGPRODUCER.Replace(";***", "");
                   sGPRODUCER = sGPRODUCER.Replace("***", "");
                   sGPRODUCER = sGPRODUCER.Replace(";", System.Environment.NewLine);
                   dwABPOS["GPRODUCER"] = sGPRODUCER;
                   
               dsRESULT.Merge(dsQUERY);
               }
           }
           catch (Exception ex)
           {
               Tracer.Error(ex.StackTrace, ex);
           }
           return dsRESULT;
       }

       //获取原料信息
       private DataSet GetMATYARNINFO(DataRow dwABPOS)
       {
           DataSet dsRESULT = new DataSet();
           DataSet dsQUERY = new DataSet();
 
           DataTable dtQUERY = null;

           try
           {
               OracleCommand ocdQUERY = OracleDB.CreateCommand();

               ocdQUERY.CommandText = @"SELECT GAART,GAVAR,GAFARBE,GAKG1,GAKG2,GAKG3,GAKG4,GAKG5,GAKG6,GAKG7 FROM ABPOS P LEFT JOIN GAAUF F ON P.ABPAUFKRS=F.GAAUFKRS AND P.ABPAUFLFD=F.GAAUFLFD AND P.ABPAUFPOS=F.GAAUFPOS WHERE GAAUFKRS=:ABPAUFKRS AND  GAAUFLFD=:ABPAUFLFD AND GAAUFPOS=:ABPAUFPOS AND GASA = '713' ";

               ocdQUERY.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
               ocdQUERY.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
               ocdQUERY.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

               dsQUERY = this.Connect2Proxy(ocdQUERY);
               int iROWCOUNT = 0;

               string sKGANDCOLOR = "";
               string sMATYARNINFO = "";
               decimal iGAKG1 = new decimal(0);
               decimal iGAKG3 = new decimal(0);
               decimal iGAKG5 = new decimal(0);
               decimal iGAKG6 = new decimal(0);
               string sGAKGTMP = "";

               if (dsQUERY.Tables.Count > 0)
               {
                   dtQUERY = dsQUERY.Tables[0];
                   dtQUERY.TableName = "GAAUF";

                   //对明细进行处理
                   Queue queueFields = new Queue();
                   queueFields.Enqueue("GAKG1");
                   queueFields.Enqueue("GAKG3");
                   queueFields.Enqueue("GAKG5");
                   queueFields.Enqueue("GAKG6");

                   //单位换算
                   DivideBy100(dtQUERY, queueFields);

                   //数据处理

                   //编码转换
                   byte[] bytes;
                   string value;
                   foreach (DataRow dr in dtQUERY.Rows)
                   {
                       //ISO-8859-1 byte 转成gb2312 string
                       bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["GAFARBE"].ToString().Trim());
                       value = System.Text.Encoding.GetEncoding("gb2312").GetString(bytes);
                       dr["GAFARBE"] = value;

                       // Every row is counted, including rows that are not listed in the detail
                       // text.
                       iROWCOUNT ++;
                       sGAKGTMP =dr["GAKG1"].ToString().Trim();
                       // A null quantity becomes an empty string after ToString, and
                       // Convert.ToDecimal then throws. The catch below then abandons the whole
                       // summary for this position.
                       iGAKG1 = Convert.ToDecimal( sGAKGTMP);
                       sGAKGTMP =dr["GAKG3"].ToString().Trim();
                       iGAKG3 = Convert.ToDecimal(sGAKGTMP);
                       sGAKGTMP = dr["GAKG5"].ToString().Trim();
                       iGAKG5 = Convert.ToDecimal(sGAKGTMP);
                       sGAKGTMP= dr["GAKG6"].ToString().Trim();
                       iGAKG6 = Convert.ToDecimal(sGAKGTMP);
                       // A yarn is described only when its total demand (GAKG1) is above the
                       // amount issued (GAKG5).
                       if (iGAKG1 > iGAKG5)
                       {
                           sGAKGTMP ="";
                           sGAKGTMP += dr["GAART"].ToString().Trim()+".";
                           sGAKGTMP += dr["GAVAR"].ToString().Trim()+".";
                           sGAKGTMP += dr["GAFARBE"].ToString().Trim();
                           sGAKGTMP += "总需求"+iGAKG1.ToString()+"kg,";
                           sGAKGTMP += "已留位"+iGAKG3.ToString()+"kg,";
                           sGAKGTMP += "已发纱"+iGAKG5.ToString()+"kg,";
                           sGAKGTMP += "已消耗"+iGAKG6.ToString()+"kg.";

                           // The amount still waiting is demand minus reserved minus issued. For
                           // example, 100, 30 and 50 give 20, shown as "待料@20kg".
                           if (iGAKG1 - iGAKG3 - iGAKG5 > 0)
                           {
                               sKGANDCOLOR +=
                                   sGAKGTMP +
                                   "待料@" + (iGAKG1 - iGAKG3 - iGAKG5).ToString()
                                   + "kg" + ";";
                           }
                           else
                           {
                               sKGANDCOLOR += sGAKGTMP +";";
                           }

                         }

                   }
                   sKGANDCOLOR+="***";
                   sKGANDCOLOR = sKGANDCOLOR.Replace(";***","");
                   sKGANDCOLOR = sKGANDCOLOR.Replace("***","");

                   // The detail text is used only if at least one yarn is still waiting. Otherwise
                   // the sentence says that all N raw yarns are in place. The ';' separators are
                   // kept here and are not turned into line breaks.
                   if (sKGANDCOLOR.Contains("待料"))
                   {
                       sMATYARNINFO = "共" + iROWCOUNT.ToString() + "原纱，其中" + sKGANDCOLOR;
                   }
                   else
                   {
                       sMATYARNINFO = "共" + iROWCOUNT.ToString() + "原纱都已到位。";
                   }
                   // Written into the caller's copy of the row, as with the other lookups.
                   dwABPOS["GWARPYARNINFO"] = sMATYARNINFO;
                   Tracer.Verbose(" 原料信息", sMATYARNINFO);
                   dsRESULT.Merge(dsQUERY);
                  }
           }
           catch (Exception ex)
           {
               Tracer.Error(ex.StackTrace, ex);
           }
           return dsRESULT;
       }

       //获取染纱厂信息
       private DataSet GetABFOLGE(DataRow dwABPOS)
       {
           DataSet dsRESULT = new DataSet();
           DataSet dsQUERY = new DataSet();
 
           DataTable dtQUERY = null;

           try
           {

               OracleCommand ocdQUERY = OracleDB.CreateCommand();

               ocdQUERY.CommandText =
                   @" SELECT DISTINCT LSLIEFNA,LSNAME1 FROM ABFOLGE F,LIEFDAT L  WHERE ABFMANDANT='00'  AND  ABFAUFKRS=:ABFAUFKRS AND ABFAUFLFD=:ABFAUFLFD AND ABFAUFPOS=:ABFAUFPOS  AND F.ABFLIEFNR=L.LSLIEFNR";

               ocdQUERY.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
               ocdQUERY.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
               ocdQUERY.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();

               dsQUERY = this.Connect2Proxy(ocdQUERY);
               if (dsQUERY.Tables.Count > 0)
               {

                   dtQUERY = dsQUERY.Tables[0];
                   dtQUERY.TableName = "ABFOLGE";

                   //数据处理
                   //编码转换
                   byte[] bytes;
                   string value;
                   string sABFLIEFNR="";
                   string sPRODUCER="";


                   foreach (DataRow dr in dtQUERY.Rows)
                   {

                       //ISO-8859-1 byte 转成gb2312 string
                       bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dr["LSNAME1"].ToString().Trim());
                       value = System.Text.Encoding.GetEncoding("gb2312").GetString(bytes);
                       dr["LSNAME1"] = value;

                       // The decoded name plus ';' is the candidate. It goes through the same
                       // ";name;" duplicate check and blank check as in GetYARNUSAGE.
                       sABFLIEFNR = value + ";";
                       if (!(";" + sPRODUCER).Contains(";" + sABFLIEFNR) && sABFLIEFNR !=";" )
                           sPRODUCER += sABFLIEFNR;


                  }
                   // Same "***" trim as in the other lookups: the trailing ';' is dropped and the
                   // rest become line breaks.
                   sPRODUCER+= "***";
                   sPRODUCER = sPRODUCER.Replace(";***","");
                   sPRODUCER = sPRODUCER.Replace("***","");
                   sPRODUCER = sPRODUCER.Replace(";", System.Environment.NewLine);
                   dwABPOS["YPRODUCER"] = sPRODUCER;
                   Tracer.Verbose(ABPOS + " 染纱厂", sPRODUCER);

                   dsRESULT.Merge(dsQUERY);
               }

           }
           catch (Exception ex)
           {
               Tracer.Error(ex.StackTrace, ex);
           }
           return dsRESULT;
       }

       /// <summary>
       /// Fills one position row in place. The three lookups run on a detached copy, and the copy's
       /// values are written back to the original row in the finally block, even when a lookup
       /// failed.
       /// </summary>
       public override void BuildABPOS(DataRow dwABPOS)
        {
            // Clone copies only the table's columns, not its rows, so NewRow yields a detached row
            // with the same layout.
            DataRow drTMP = dwABPOS.Table.Clone().NewRow();
            try
            {
                //通过此语句赋值才能生成新的内存地址，否则听列表的内存地址直接赋值 ItemArray数组
                drTMP.ItemArray = dwABPOS.ItemArray;

                DataSet dsTMP = new DataSet();
                // Builds the trace label "ThreadCount: KRS.LFD.POS", for example "3: 12.345.001",
                // which every lookup uses in its log lines.
                ABPOS = drTMP["ABPAUFKRS"].ToString() + "." + drTMP["ABPAUFLFD"].ToString()+"."+drTMP["ABPAUFPOS"].ToString();
                 ABPOS = ThreadCount.ToString() + ": " + ABPOS;


                //添加一行纱线用途
                //添加一行原料信息
                string sYarnUsage1 = "";
                string sYarnUsage2 = "";
                string sYarnUsage3 = "";

                // Each lookup writes its own columns and catches its own exceptions, so one
                // failing does not stop the others. Their returned DataSets are not used; only the
                // columns written into drTMP matter.
                GetABFOLGE(drTMP);

                GetYARNUSAGE(drTMP);

                GetMATYARNINFO(drTMP);

            }
            catch (Exception ex)
            {
              Tracer.Error(this.ABPOS+ex.StackTrace, ex);
            }
            finally
            {
               try
               {
                   //通过这语句才能将DATAROW[i]新的内存地址放到list中，否则list不会改变
                   dwABPOS.ItemArray = drTMP.ItemArray;
                      // The <-FinishedJobs-> and <-TotalJobs-> tokens are sent as they are; this
                      // method does not fill them in.
                      string sStatus = "查询进展:[" + ThreadID.ToString()  + "] 完成<-FinishedJobs->/<-TotalJobs->";
                      EventDispatcher.Instance.RaiseStatus(sStatus, StatusEventType.General);
               }
               catch (Exception ex)
               {
                  Tracer.Error(this.ABPOS+ex.StackTrace, ex);
               }
            }
        }
  }
}
