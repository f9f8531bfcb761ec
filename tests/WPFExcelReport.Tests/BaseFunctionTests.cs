/*
 * Tests two parts of BaseFunction: Connect2Proxy, run through a fresh SQLite-backed IntexDatabase,
 * and the column helpers SetDefault, DivideBy100 and DivideBy1000, run on a DataTable built in
 * memory.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class BaseFunctionTests
    {
        [Fact]
        public void Connect2Proxy_hands_parameters_by_name()
        {
            IntexDatabase db = new IntexDatabase();
            BaseFunction function = db.Collector<BaseFunction>();
            OracleCommand Command = db.OracleDB.CreateCommand();
            // The parameters are added in the reverse of their order in the SQL. The expected
            // "001|11" therefore holds only if values are matched to placeholders by name, not by
            // position.
            Command.CommandText = "SELECT :ABPAUFPOS AS P, :ABPAUFKRS AS K";
            Command.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = "11";
            Command.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = "001";

            DataRow row = function.Connect2Proxy(Command).Tables[0].Rows[0];

            Assert.Equal("001|11", row["P"] + "|" + row["K"]);
        }

        [Fact]
        public void SetDefault_and_DivideBy_fill_and_scale_number_and_text_columns()
        {
            BaseFunction function = new BaseFunction();
            DataTable table = new DataTable();
            table.Columns.Add("ABPSOLLMENGE1", typeof(decimal));
            table.Columns.Add("GMETER", typeof(string));
            table.Columns.Add("KDKUNDNA", typeof(string));
            table.Rows.Add(12345M, "150000", DBNull.Value);
            table.Rows.Add(DBNull.Value, "", "x");

            // SetDefault puts 0 into the DBNull of the decimal column and "" into the DBNull of
            // the text column, and keeps existing values such as "x".
            function.SetDefault(table);
            Assert.Equal(new object[] { 0M, "", "x" }, table.Rows[1].ItemArray);
            Assert.Equal("", table.Rows[0]["KDKUNDNA"]);

            // a column the table lacks is passed over (AB55 queues SBEAMLENG)
            function.DivideBy100(table, new Queue(new[] { "SBEAMLENG", "ABPSOLLMENGE1" }));
            function.DivideBy1000(table, new Queue(new[] { "GMETER" }));
            // Worked values: 12345 / 100 gives 123.45 in the decimal column, and the text "150000"
            // / 1000 gives "150". An empty text and a 0 stay as they are.
            Assert.Equal(123.45M, table.Rows[0]["ABPSOLLMENGE1"]);
            Assert.Equal("150", table.Rows[0]["GMETER"]);
            Assert.Equal("", table.Rows[1]["GMETER"]);
            Assert.Equal(0M, table.Rows[1]["ABPSOLLMENGE1"]);
        }
    }
}
