/*
 * Checks RP02SUMData as RP02SUM uses it. GetABPOS first returns one row per sales order. Then each
 * row gets a fresh collector, given a ThreadID and the shared WBOrder table, and BuildABPOS runs
 * on it. The expected result is one WBOrder line per DI with its factories and PR counts, and a
 * sales order without any DI is gone from ABPOS. SeedQuery links three sales orders through two VA
 * orders to five DIs and four PRs.
 */
using ReflectionStudio.Core.Database;
using System;
using System.Data;
using System.Linq;
using Xunit;
using static WPFExcelReport.Tests.IntexDatabase;

namespace WPFExcelReport.Tests
{
    public class RP02SUMDataTests
    {
        /// <summary>
        /// Sales order -> VA order -> DI (weaving) and PR orders; factory L01 一厂, L02 二厂.
        /// </summary>
        private static void SeedQuery(IntexDatabase db)
        {
            // Sales order 11-000103-001 gets no VA, DI or PR below, which makes it the one
            // expected to disappear after BuildABPOS.
            db.Run("INSERT INTO LIEFDAT VALUES ('00','L01','F1'," + Gb("一厂") + "),('00','L02','F2'," + Gb("二厂") + ");"
                + "INSERT INTO KDSTAMM VALUES ('C01'," + Gb("上海纺织") + "),('C02'," + Gb("杭州印染") + ");"
                + "INSERT INTO VKPOS (VKPMANDANT,VKPAUFKRS,VKPAUFLFD,VKPAUFPOS,VKPKUNDNR,VKPWUTERM,VKPMENGE1,VKPKDARTNR,VKPKDBEZ,VKPKDFARBNR,VKPPOSTYP,VKPSA,VKPERL) VALUES"
                + " ('00','11','000101','001','C01',20270115,100000,'A1','B1','C1','STD','  ','N'),"
                + " ('00','11','000102','001','C02',20270120,50000,'A2','B2','C2','STD','  ','N'),"
                + " ('00','11','000103','001','C01',20270125,20000,'A3','B3','C3','STD','  ','N');");
            // reservations: VA -> sales order, DI/PR -> VA (PR points at its DI)
            db.Run("INSERT INTO ABAUFM (ABAAUFKRS,ABAAUFLFD,ABAAUFPOS,ABAAPOS,ABAVKAUFTYP,ABAVKAUFKRS,ABAVKAUFLFD,ABAVKAUFPOS,ABADIAUFKRS,ABADIAUFLFD,ABADIAUFPOS,ABASANZSTK,ABASSTKLG) VALUES"
                + " ('22','000201','001','0001','K','11','000101','001','  ','000000','000',10,100000),"
                + " ('22','000202','001','0001','K','11','000102','001','  ','000000','000',5,100000),"
                + " ('33','000301','001','0001','A','22','000201','001','  ','000000','000',0,0),"
                + " ('33','000302','001','0001','A','22','000201','001','  ','000000','000',0,0),"
                + " ('44','000401','001','0001','A','22','000201','001','33','000301','001',0,0),"
                + " ('44','000402','001','0001','A','22','000201','001','33','000301','001',0,0),"
                + " ('44','000403','001','0001','A','22','000201','001','33','000302','001',0,0),"
                + " ('33','000303','001','0001','A','22','000202','001','  ','000000','000',0,0),"
                + " ('33','000304','001','0001','A','22','000202','001','  ','000000','000',0,0),"
                + " ('33','000305','001','0001','A','22','000202','001','  ','000000','000',0,0),"
                + " ('44','000404','001','0001','A','22','000202','001','33','000303','001',0,0);");
            // The DIs' ABPLIEFNR gives WBFactoryName: 301, 303 and 305 are at L01, and 302 and 304
            // are at L02.
            db.Run("INSERT INTO ABPOS (ABPMANDANT,ABPAUFKRS,ABPAUFLFD,ABPAUFPOS,ABPAUFART,ABPART,ABPVAR,ABPFARBE,ABPSOLLMENGE1,ABPSOLLMENGE8,ABPEALFM,ABPWVDAT,ABPLIEFDAT,ABPERLDAT,ABPERLKZ,ABPLIEFNR) VALUES"
                + " ('00','22','000201','001','VA','ART1','01'," + Gb("红") + ",100000,0,0,20261201,20261215,0,' ',''),"
                + " ('00','22','000202','001','VA','ART2','01'," + Gb("蓝") + ",50000,0,0,20261201,20261215,0,' ',''),"
                + " ('00','33','000301','001','DI','ART1','01'," + Gb("红") + ",60000,0,0,20261205,20261210,0,' ','L01'),"
                + " ('00','33','000302','001','DI','ART1','01'," + Gb("红") + ",40000,0,0,20261206,20261211,0,' ','L02'),"
                + " ('00','44','000401','001','PR','ART1','01'," + Gb("红") + ",30000,0,0,20261205,20261210,0,' ','L01'),"
                + " ('00','44','000402','001','PR','ART1','01'," + Gb("红") + ",30000,0,0,20261205,20261210,0,' ','L01'),"
                + " ('00','44','000403','001','PR','ART1','01'," + Gb("红") + ",40000,0,0,20261206,20261211,0,' ','L02'),"
                + " ('00','33','000303','001','DI','ART2','01'," + Gb("蓝") + ",20000,0,0,20261205,20261210,0,' ','L01'),"
                + " ('00','33','000304','001','DI','ART2','01'," + Gb("蓝") + ",20000,0,0,20261205,20261210,0,' ','L02'),"
                + " ('00','33','000305','001','DI','ART2','01'," + Gb("蓝") + ",10000,0,0,20261205,20261210,0,' ','L01'),"
                + " ('00','44','000404','001','PR','ART2','01'," + Gb("蓝") + ",20000,0,0,20261205,20261210,0,' ','L01');");
            // PR states: planned, started, ended (started and ended)
            db.Run("INSERT INTO ABFOLGE (ABFMANDANT,ABFAUFKRS,ABFAUFLFD,ABFAUFPOS,ABFKENNUNG,ABFLIEFNR,ABFISTARTDAT,ABFIENDDAT) VALUES"
                + " ('00','44','000401','001','RP','L01',0,0),"
                + " ('00','44','000402','001','RP','L01',20261201,0),"
                + " ('00','44','000403','001','RP','L02',20261120,20261205),"
                + " ('00','44','000404','001','RP','L01',20261202,0);");
        }

        /// <summary>The WBOrder table that RP02SUM.Window_Loaded builds.</summary>
        private static DataTable NewWBOrder()
        {
            DataTable table = new DataTable("WBOrder");
            foreach (string name in "VKPAUFNUM KDKUNDNA VKPWUTERM ARTICLE STDBATCHNO SBEAMLENG SBEAMNO WEFTYARNSTATUS WBOrder WBFactoryName PBFactoryName".Split(' '))
                table.Columns.Add(name, typeof(string));
            foreach (string name in "PBRunning PBFinished PBWaiting PBPlan".Split(' '))
                table.Columns.Add(name, typeof(short));
            return table;
        }

        [Fact]
        public void Query_builds_weaving_orders_per_factory_and_drops_orders_without_any()
        {
            IntexDatabase db = new IntexDatabase();
            SeedQuery(db);
            INTEXDataSet setUI = new INTEXDataSet();
            // Merged into setUI so that both data.tablePBOrder and the assertions find it as
            // Tables["WBOrder"].
            setUI.Merge(NewWBOrder());
            DataRow dwUIABPOS = setUI.ABPOS.NewRow();
            // ABPZUGET is the only filter set on the screen row.
            dwUIABPOS["ABPZUGET"] = "0";
            RP02SUMData query = db.Collector<RP02SUMData>();

            setUI.Merge(query.GetABPOS(dwUIABPOS));
            // Three rows, one per sales order, with 11-000103-001 still among them at this point.
            Assert.Equal(3, setUI.ABPOS.Rows.Count);
            Assert.Equal("上海纺织", setUI.ABPOS.Rows[0]["KDKUNDNA"]);
            Assert.Equal("11-000101-001", setUI.ABPOS.Rows[0]["VKPAUFNUM"]);

            int thread = 0;
            // The loop runs over a copy, because by the end the row of 11-000103-001 is gone from
            // setUI.ABPOS.
            foreach (DataRow dr in setUI.ABPOS.ToList())
            {
                // Each row gets its own collector and ThreadID, but all of them append to the one
                // WBOrder table, so lines come out in the order rows are processed.
                RP02SUMData data = db.Collector<RP02SUMData>();
                data.tablePBOrder = setUI.Tables["WBOrder"];
                data.ThreadID = thread++;
                data.BuildABPOS(dr);
            }

            string[] rows = setUI.Tables["WBOrder"].Rows.Cast<DataRow>().Select(r => string.Join("|", r["VKPAUFNUM"], r["KDKUNDNA"], r["WBOrder"], r["WBFactoryName"], r["PBFactoryName"], r["PBPlan"], r["PBRunning"], r["PBFinished"])).ToArray();
            // DI 301 counts PR 401 (no start date) as planned and PR 402 (started, no end) as
            // running, and DI 303 counts PR 404 as running.
            Assert.Equal(new[]
            {
                "11-000101-001|上海纺织|33-000301-001|一厂|一厂|1|1|0",
                "11-000101-001|上海纺织|33-000302-001|二厂|二厂|0|0|0",
                "11-000102-001|杭州印染|33-000303-001|一厂|一厂|0|1|0",
                "11-000102-001|杭州印染|33-000304-001|二厂|二厂|0|0|0",
                "11-000102-001|杭州印染|33-000305-001|一厂|一厂|0|0|0",
            }, rows);
            // Only sales orders with at least one DI remain, in their original order.
            Assert.Equal(new[] { "11-000101-001", "11-000102-001" }, setUI.ABPOS.Select(r => r["VKPAUFNUM"].ToString()).ToArray());
            // GWBORDER lists the first sales order's DIs, joined with ';'.
            Assert.Equal("33-000301-001;33-000302-001", setUI.ABPOS.Rows[0]["GWBORDER"]);
        }
    }
}
