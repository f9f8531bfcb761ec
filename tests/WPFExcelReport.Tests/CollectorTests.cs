/*
 * Drives the AB05AV95Data, AB45AV95Data, AB50AV95Data and AB55AV95Data collectors, each made by
 * IntexDatabase.Collector, against one SQLite database per test. Most tests seed it through
 * SeedChain. They then merge what GetABPOS or LoadABPOS returns into an INTEXDataSet, so the row
 * belongs to its ABPOS table. Next they fill more columns on that row in place with BuildABPOS or
 * single Get calls, and compare the columns as one joined string. Amounts are seeded in stored
 * form and come back scaled, and Chinese text is seeded through Gb and expected back as plain
 * text.
 */
using ReflectionStudio.Core.Database;
using System.Collections;
using System.Data;
using Xunit;
using static WPFExcelReport.Tests.IntexDatabase;

namespace WPFExcelReport.Tests
{
    /// <summary>
    /// The collectors as their screens call them: GetABPOS/LoadABPOS into an INTEXDataSet, then BuildABPOS on a row.
    /// Chain: sales order 11-000101-001 <- VA 22-000201-001 <- DI 33-000301-001 <- PR 44-000401-001,
    /// warping order VW 55-000501-001 -> DI, yarn order 77-000701-001 -> DI and VW.
    /// </summary>
    public class CollectorTests
    {
        /// <summary>
        /// Seeds the tables the tests below read: suppliers with factory names, one customer, the
        /// sales order and the yarn colour text. It then adds the orders in ABPOS, their
        /// reservations in ABAUFM, their operations in ABFOLGE, the yarn demand in GAAUF, and warp
        /// beams in BABST and BABEW.
        /// </summary>
        private static IntexDatabase SeedChain()
        {
            IntexDatabase db = new IntexDatabase();
            db.Run("INSERT INTO LIEFDAT VALUES ('00','L01','F1'," + Gb("一厂") + "),('00','L03','F3'," + Gb("整理厂") + "),('00','L04','F4'," + Gb("浆纱厂") + "),('00','L05','F5'," + Gb("染纱厂") + ");"
                + "INSERT INTO KDSTAMM VALUES ('C01'," + Gb("上海纺织") + ");"
                + "INSERT INTO VKPOS (VKPMANDANT,VKPAUFKRS,VKPAUFLFD,VKPAUFPOS,VKPKUNDNR,VKPNEUDAT,VKPWUTERM,VKPMENGE1,VKPKDARTNR,VKPKDBEZ,VKPKDFARBNR,VKPPOSTYP,VKPSA,VKPERL)"
                + " VALUES ('00','11','000101','001','C01',20261101,20270115,100000,'A1','B1','C1','STD','  ','N');"
                + "INSERT INTO BSFARB VALUES ('00','YARN1','01'," + Gb("白") + "," + Gb("漂白") + ");");
            // The tests read ABPOS amounts back divided by 100: 100000 shows as 1000, the VW row's
            // 120000 and 400 as 1200 and 4, and the GA row's 5000 as 50. The VW variant '01 ' has
            // a trailing blank while BSFARB holds '01', yet the expected 漂白 must still be found
            // for it.
            db.Run("INSERT INTO ABPOS (ABPMANDANT,ABPAUFKRS,ABPAUFLFD,ABPAUFPOS,ABPAUFART,ABPART,ABPVAR,ABPFARBE,ABPBESCHICH,ABPSOLLMENGE1,ABPSOLLMENGE5,ABPSOLLMENGE8,ABPWVDAT,ABPLIEFDAT,ABPERLDAT,ABPERLKZ,ABPLIEFNR) VALUES"
                + " ('00','22','000201','001','VA','ART1','01','R01'," + Gb("柔软") + ",100000,0,0,20261201,20261215,0,' ','L03'),"
                + " ('00','33','000301','001','DI','ART1','01','R01','',60000,0,0,20261205,20261210,0,' ','L01'),"
                + " ('00','44','000401','001','PR','ART1','01','R01','',30000,0,0,20261205,20261210,0,' ','L01'),"
                + " ('00','55','000501','001','VW','YARN1','01 '," + Gb("白") + ",'',120000,0,400,20261203,20261210,20261209,' ','L04'),"
                + " ('00','77','000701','001','GA','YARN1','01'," + Gb("白") + ",'',0,5000,0,20261125,20261130,0,' ','L05');");
            // Reservations of type 'K' point at the sales order and those of type 'A' at another
            // production order; the PR has both kinds, and ABADIAUF names its DI. Pieces × piece
            // length give the reserved quantity: the VA's 10 × 100000 expects 1093.6 and the PR's
            // 2 × 100000 expects 218.7, both equal to product / 1000 / 0.9144. The yarn order's
            // ABARESMG values of 150000 and 80000 come back as 150 and 80.
            db.Run("INSERT INTO ABAUFM (ABAMANDANT,ABAAUFKRS,ABAAUFLFD,ABAAUFPOS,ABAAPOS,ABAVKAUFTYP,ABAVKAUFKRS,ABAVKAUFLFD,ABAVKAUFPOS,ABADIAUFKRS,ABADIAUFLFD,ABADIAUFPOS,ABASANZSTK,ABASSTKLG,ABARESMG) VALUES"
                + " ('00','22','000201','001','0001','K','11','000101','001','  ','000000','000',10,100000,0),"
                + " ('00','33','000301','001','0001','A','22','000201','001','  ','000000','000',0,0,0),"
                + " ('00','44','000401','001','0001','A','22','000201','001','33','000301','001',0,0,0),"
                + " ('00','44','000401','001','0002','K','11','000101','001','  ','000000','000',2,100000,0),"
                + " ('00','55','000501','001','0001','A','33','000301','001','  ','000000','000',0,0,0),"
                + " ('00','77','000701','001','0002','A','33','000301','001','  ','000000','000',0,0,150000),"
                + " ('00','77','000701','001','0003','A','55','000501','001','  ','000000','000',0,0,80000);");
            // The PR's loom is ABFMNRKRS + ABFMLFDNR + ABFMPOS, "W1" + "0012" + "01" = W1001201,
            // with ABFISTARTDAT as its start. The VW's ABFRUECKDAT 20261208 comes back as
            // JSACTDATE.
            db.Run("INSERT INTO ABFOLGE (ABFMANDANT,ABFAUFKRS,ABFAUFLFD,ABFAUFPOS,ABFAFOLGE,ABFKENNUNG,ABFAGANG,ABFMANUELKZ,ABFLIEFNR,ABFMNRKRS,ABFMLFDNR,ABFMPOS,ABFISTARTDAT,ABFIENDDAT,ABFRUECKDAT) VALUES"
                + " ('00','22','000201','001','010','  ','  ','N','L03','','','',0,0,0),"
                + " ('00','33','000301','001','010','  ','  ','N','L01','','','',0,0,0),"
                + " ('00','44','000401','001','010','RP','  ','N','L01','W1','0012','01',20261201,0,0),"
                + " ('00','55','000501','001','010','  ','SZ','N','L04','','','',0,0,20261208),"
                + " ('00','77','000701','001','010','  ','  ','N','L05','','','',0,0,0);");
            // weft of the PR: 100kg needed, 20 reserved, 50 issued, 40 used -> 30kg short; yarn of 77: 80 needed, 10 issued -> 70 short
            db.Run("INSERT INTO GAAUF (GAAUFKRS,GAAUFLFD,GAAUFPOS,GASA,GAART,GAVAR,GAFARBE,GAKG1,GAKG3,GAKG5,GAKG6) VALUES"
                + " ('44','000401','001','723','WY1','01'," + Gb("黑") + ",10000,2000,5000,4000),"
                + " ('55','000501','001','723','GA1','01','',0,0,0,0),"
                + " ('77','000701','001','713','RY1','01'," + Gb("灰") + ",8000,0,1000,0);"
                + "INSERT INTO ZUTEI VALUES ('44','000401','001',20261203);"
                + "INSERT INTO BABST VALUES ('B1','000001','55','000501','001'," + Gb("缸1") + ",3000,3000),('B1','000002','55','000501','001'," + Gb("缸1") + ",3000,3000);"
                + "INSERT INTO BABEW (BBBAUMKRS,BBBAUMLFD,BBAUFKRS,BBAUFLFD,BBAUFPOS,BBBS,BBWERTDAT) VALUES ('B1','000001','55','000501','001','13',20261204);");
            return db;
        }

        /// <summary>
        /// Builds an ABPOS row holding only the three key columns, in the form a screen hands to a
        /// collector. The row is never added to the table. The AB45 and AB50 tests pass "" for lfd
        /// and pos and still get the single order of that ABPAUFKRS.
        /// </summary>
        private static DataRow Order(INTEXDataSet setUI, string krs, string lfd, string pos)
        {
            DataRow dwABPOS = setUI.ABPOS.NewRow();
            dwABPOS["ABPAUFKRS"] = krs;
            dwABPOS["ABPAUFLFD"] = lfd;
            dwABPOS["ABPAUFPOS"] = pos;
            return dwABPOS;
        }

        [Fact]
        public void AB05_greige_orders_delivered_in_the_period_with_customer_and_finishing_receipt()
        {
            IntexDatabase db = SeedChain();
            // Receipts of the VA order: greige pieces booked on 1201, 1202 and 1220, and one
            // finishing piece S4 booked twice, once with WBEWWAKZ 'F' and once with 'R'. WBBST
            // ties the first two pieces to P1 and the third to P2.
            db.Run("INSERT INTO WBBEW (WBEWMANDANT,WBEWAUFKRS,WBEWAUFLFD,WBEWAUFPOS,WBEWRWKRS,WBEWRWLFD,WBEWPOS,WBEWWAKZ,WBEWBS,WBEWAFOLGE,WBEWFC,WBEWTP,WBEWBELEG,WBEWLFDNR,WBEWSTKNR,WBEWMTR,WBEWWERTDAT,WBEWBUCHDAT) VALUES"
                + " ('00','22','000201','001','R1','000001','001','R','21','010','AV10','','G1',1,'S1',75000,20261201,20261201),"
                + " ('00','22','000201','001','R1','000001','002','R','21','010','AV10','','G2',1,'S2',75000,20261202,20261202),"
                + " ('00','22','000201','001','R1','000001','003','R','21','010','AV10','','G3',1,'S3',99000,20261220,20261220),"
                + " ('00','22','000201','001','','','','F','13','020','','','B1',1,'S4',148500,20261205,20261205),"
                + " ('00','22','000201','001','','','','R','13','020','','','B1',2,'S4',148500,20261205,20261205);"
                + "INSERT INTO WBBST VALUES ('00','R1','000001','001','P1'),('00','R1','000001','002','P1'),('00','R1','000001','003','P2');");
            INTEXDataSet setUI = new INTEXDataSet();
            DataRow dwUIABPOS = setUI.ABPOS.NewRow();
            // The period from 20261201 to 20261210 keeps the pieces of 1201 and 1202 and leaves
            // out the one of 1220. GMETER is then (75000 + 75000) / 1000 = 150 over 2 pieces, and
            // SIZEBATCHNO is P1, not P2.
            dwUIABPOS["GISSUEDATE"] = "20261201";
            dwUIABPOS["FGETDATE"] = "20261210";
            AB05AV95Data data = db.Collector<AB05AV95Data>();

            setUI.Merge(data.GetABPOS(dwUIABPOS));
            DataRow dwABPOS = Assert.Single(setUI.ABPOS);
            Assert.Equal("ART1-R01-01|150|2|20261201|P1", string.Join("|", dwABPOS["ARTICLE"], dwABPOS["GMETER"], dwABPOS["GPCNUM"], dwABPOS["GISSUEDATE"], dwABPOS["SIZEBATCHNO"]));

            data.GetVKPOS(dwABPOS);
            data.GetFFABRICINFO(dwABPOS);
            // STDBATCHNO is VKPKDARTNR, VKPKDBEZ and VKPKDFARBNR run together as A1B1C1, while the
            // AB45 test expects the same parts joined with ';'.
            Assert.Equal("11-000101-001|上海纺织|1093.6|A1B1C1", string.Join("|", dwABPOS["VKPAUFKRS"] + "-" + dwABPOS["VKPAUFLFD"] + "-" + dwABPOS["VKPAUFPOS"], dwABPOS["KDKUNDNA"], dwABPOS["ABARESQTY"], dwABPOS["STDBATCHNO"]));
            // The 'F' and 'R' rows of piece S4 count once: FPCNUM is 1 and FMETER is 148500 / 1000
            // = 148.5, not the sum of both rows.
            Assert.Equal("20261205|148.5|1|-10", string.Join("|", dwABPOS["FGETDATE"], dwABPOS["FMETER"], dwABPOS["FPCNUM"], dwABPOS["FNGRDIFF"]));
        }

        [Fact]
        public void AB05_lot_queries_read_the_procedure_table_with_and_without_its_owner()
        {
            IntexDatabase db = new IntexDatabase();
            // One row of the report table ICC_AB05AV95. The two queries name it with and without
            // the INTEX owner, and this test database resolves both names to the same file.
            db.Run("INSERT INTO ICC_AB05AV95 VALUES ('22','000201','001','LOT1','ART1'," + Gb("红") + "," + Gb("柔软") + ",500,100000,'150000');");
            AB05AV95Data data = db.Collector<AB05AV95Data>();
            INTEXDataSet setData = new INTEXDataSet();

            DataRow byLFD = data.GetABPOSBYABPLFD(null).Tables["ABPOS"].Rows[0];
            DataRow byLot = data.GetABPOSBYLOT(ref setData, null).Tables["ABPOS"].Rows[0];

            // Worked values: 100000 / 100 = 1000 and 500 / 100 = 5, while the text '150000' / 1000
            // = 150. 红 and 柔软 come back decoded from their Gb form.
            Assert.Equal("红|柔软|1000|5|150", string.Join("|", byLFD["ABPFARBE"], byLFD["ABPBESCHICH"], byLFD["ABPSOLLMENGE1"], byLFD["ABPRESMGE"], byLFD["GMETER"]));
            Assert.Equal("1000|150", byLot["ABPSOLLMENGE1"] + "|" + byLot["GMETER"]);
            // the caller's data set gets the amounts already divided
            Assert.Equal("LOT1|柔软|1000", setData.ABPOS.Rows[0]["ABPLOT"] + "|" + setData.ABPOS.Rows[0]["ABPBESCHICH"] + "|" + setData.ABPOS.Rows[0]["ABPSOLLMENGE1"]);
        }

        [Fact]
        public void AB45_warping_orders_with_sales_order_weaving_factory_and_yarn()
        {
            IntexDatabase db = SeedChain();
            INTEXDataSet setUI = new INTEXDataSet();
            AB45AV95Data data = db.Collector<AB45AV95Data>();

            // With lfd and pos left empty, VWORDERNUM comes back as 55-501-1, without leading
            // zeros. SPRODUCER is the VW's supplier L04, BSFBEZ is the BSFARB text of YARN1/01,
            // and JSACTDATE is the VW's ABFRUECKDAT.
            setUI.Merge(data.LoadABPOS(Order(setUI, "55", "", "")));
            DataRow dwABPOS = Assert.Single(setUI.ABPOS);
            Assert.Equal("55-501-1|浆纱厂|漂白|1200|4|20261208", string.Join("|", dwABPOS["VWORDERNUM"], dwABPOS["SPRODUCER"], dwABPOS["BSFBEZ"], dwABPOS["ABPSOLLMENGE1"], dwABPOS["ABPSOLLMENGE8"], dwABPOS["JSACTDATE"]));

            // The expected values come from along the chain VW → DI → VA → sales order. VKPNEUDAT
            // comes from the sales order and GPRODUCER is the DI's supplier L01. ARTICLE is
            // ABPART-ABPFARBE-ABPVAR, and REMARK lists the VW's GAAUF article followed by ';'.
            data.BuildABPOS(dwABPOS);
            Assert.Equal("20261101|A1;B1;C1|一厂|ART1-R01-01|GA1;", string.Join("|", dwABPOS["VKPNEUDAT"], dwABPOS["STDBATCHNO"], dwABPOS["GPRODUCER"], dwABPOS["ARTICLE"], dwABPOS["REMARK"]));

            // a running number past 32767 is still an order
            db.Run("UPDATE ABPOS SET ABPAUFLFD='050001' WHERE ABPAUFKRS='55'; UPDATE ABFOLGE SET ABFAUFLFD='050001' WHERE ABFAUFKRS='55';");
            // The UPDATE moves ABFOLGE to 050001 as well, so both tables still match on the key.
            // The number comes back as 50001, with only its leading zero dropped.
            Assert.Equal("55-50001-1", data.LoadABPOS(Order(setUI, "55", "050001", "")).Tables["ABPOS"].Rows[0]["VWORDERNUM"]);
        }

        [Fact]
        public void AB50_yarn_order_with_its_use_producers_and_missing_yarn()
        {
            IntexDatabase db = SeedChain();
            INTEXDataSet setUI = new INTEXDataSet();
            AB50AV95Data data = db.Collector<AB50AV95Data>();

            setUI.Merge(data.GetABPOS(Order(setUI, "77", "", "")));
            DataRow dwABPOS = Assert.Single(setUI.ABPOS);
            data.BuildABPOS(dwABPOS);

            // 5000 / 100 = 50, read from the table row, which after the merge is the same row as
            // dwABPOS.
            Assert.Equal("50", setUI.ABPOS.Rows[0]["ABPSOLLMENGE5"].ToString());
            Assert.Equal("染纱厂", dwABPOS["YPRODUCER"]);
            // The reservation to the DI is listed as weft (纬纱) and the one to the VW as warp (经纱).
            // 150000 and 80000 read as 150 and 80, one per line with the platform newline.
            Assert.Equal("纬纱:150\r\n经纱:80".Replace("\r\n", System.Environment.NewLine), dwABPOS["YARNUSAGE"]);
            // GPRODUCER is the supplier of the DI (L01) and SPRODUCER that of the VW (L04), both
            // reached through the yarn order's reservations.
            Assert.Equal("一厂|浆纱厂", dwABPOS["GPRODUCER"] + "|" + dwABPOS["SPRODUCER"]);
            Assert.Equal("共1原纱，其中RY1.01.灰总需求80kg,已留位0kg,已发纱10kg,已消耗0kg.待料@70kg", dwABPOS["GWARPYARNINFO"]);
        }

        [Fact]
        public void AB55_weaving_run_with_customer_finishing_beams_loom_and_weft()
        {
            IntexDatabase db = SeedChain();
            INTEXDataSet setUI = new INTEXDataSet();
            AB55AV95Data data = db.Collector<AB55AV95Data>();

            // Looked up by its full key. WPRODUCER and the WBAUF columns come from the PR's
            // ABADIAUF link to DI 33-000301-001 and that DI's supplier, and ABPSOLLMENGE1 is 30000
            // / 100 = 300.
            setUI.Merge(data.GetABPOS(Order(setUI, "44", "000401", "001")));
            DataRow dwABPOS = Assert.Single(setUI.ABPOS);
            Assert.Equal("一厂|33|000301|001|300", string.Join("|", dwABPOS["WPRODUCER"], dwABPOS["WBAUFKRS"], dwABPOS["WBAUFLFD"], dwABPOS["WBAUFPOS"], dwABPOS["ABPSOLLMENGE1"]));

            data.BuildABPOS(dwABPOS);
            // reserved to the VA order ('A') and to the sales order ('K'): the customer comes from 'K'
            Assert.Equal("11|上海纺织|1000|218.7", string.Join("|", dwABPOS["VKPAUFKRS"], dwABPOS["KDKUNDNA"], dwABPOS["VKPMENGE1"], dwABPOS["ABARESQTY"]));
            // The finishing factory and the finish both come from the VA order: its supplier L03
            // and its ABPBESCHICH.
            Assert.Equal("整理厂|柔软", dwABPOS["FPRODUCER"] + "|" + dwABPOS["FFINISH"]);
            // The VW is the order reserved to the PR's DI (55 → 33). SBEAMLENG and SBEAMNO are its
            // 120000 and 400 divided by 100, and its two BABST beams of 3000 each give ABEAMNO 2
            // and BEAMALENG 600.
            Assert.Equal("55-000501-001|浆纱厂|漂白|1200|4|600|2", string.Join("|", dwABPOS["VWORDERNUM"], dwABPOS["SPRODUCER"], dwABPOS["VWFARBE"], dwABPOS["SBEAMLENG"], dwABPOS["SBEAMNO"], dwABPOS["BEAMALENG"], dwABPOS["ABEAMNO"]));
            // the beams of the warping order: sizing finished (BABEW 13) and their batch
            Assert.Equal("20261204|缸1", dwABPOS["SENDDATE"] + "|" + dwABPOS["SIZEBATCHNO"]);
            Assert.Equal("一厂|W1001201|20261201", string.Join("|", dwABPOS["GPRODUCER"], dwABPOS["GLOOMNUM"], dwABPOS["GSTARTDATE"]));
            // The short amount is need − reserved − issued: 100 − 20 − 50 = 30. The 40 already
            // used is not subtracted.
            Assert.Equal("共1色纬纱，其中WY1.01.黑总需求100kg,已留位20kg,已发纱50kg,已消耗40kg.待料@30kg", dwABPOS["GWEFTINFO"]);
            // The remaining yarn is issued minus used: 50 − 40 = 10.
            Assert.Equal("WY1.01.黑.剩余纱线：10", dwABPOS["WEFTYARNSTATUS"]);
        }

        [Fact]
        public void Only_a_customer_reservation_names_the_sales_order_and_arrived_yarn_is_not_short()
        {
            IntexDatabase db = SeedChain();
            // Raising the PR's reserved amount to 5000 and the yarn order's issued amount to 8000
            // brings both short amounts to zero: 100 − 50 − 50 = 0 and 80 − 0 − 80 = 0. That
            // switches both texts to their all-arrived form.
            db.Run("UPDATE GAAUF SET GAKG3=5000 WHERE GAAUFKRS='44'; UPDATE GAAUF SET GAKG5=8000 WHERE GAAUFKRS='77';");
            INTEXDataSet setUI = new INTEXDataSet();
            DataRow di = Order(setUI, "33", "000301", "001");
            DataRow pr = Order(setUI, "44", "000401", "001");
            AB55AV95Data data = db.Collector<AB55AV95Data>();

            // DI 33 has only an 'A' reservation, so no sales order or customer is set. The
            // expected "|" holds whether the columns stay DBNull or become "", because DBNull
            // concatenates as an empty string.
            data.GetVKPOS(di);
            data.GetMATYARNINFO(pr, pr);
            Assert.Equal("|", di["VKPAUFKRS"] + "|" + di["KDKUNDNA"]);
            Assert.Equal("共1色纬纱都已到位。", pr["GWEFTINFO"]);

            AB50AV95Data yarn = db.Collector<AB50AV95Data>();
            DataRow dwABPOS = Order(setUI, "77", "000701", "001");
            // The row was never merged into setUI, and BuildABPOS still fills GWARPYARNINFO on it.
            yarn.BuildABPOS(dwABPOS);
            Assert.Equal("共1原纱都已到位。", dwABPOS["GWARPYARNINFO"]);
        }
    }
}
