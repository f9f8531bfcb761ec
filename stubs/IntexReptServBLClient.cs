// 替身(stand-in)：Intex报表服务IntexReptServBLClient（WCF服务，后面是Intex的Oracle数据库）。
// Connect2Proxy交来的语句连同:NAME参数在一个SQLite数据库(Mono.Data.Sqlite)上执行，结果以DataSet返回；
// 表的所有者INTEX指向同一个库。数据库文件不存在时按IntexSchema.sql建表。
// 存储过程属于Oracle数据库，内容未知：不执行，只写一行说明。
namespace WPFExcelReport
{
    using Mono.Data.Sqlite;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public class IntexReptServBLClient
    {
        public string DataSource;

        public IntexReptServBLClient(string DataSource)
        {
            this.DataSource = DataSource;
            if (File.Exists(DataSource))
            {
                return;
            }
            using (StreamReader reader = new StreamReader(typeof(IntexReptServBLClient).Assembly.GetManifestResourceStream("IntexSchema.sql")))
            using (SqliteConnection conn = Open())
            {
                new SqliteCommand(reader.ReadToEnd(), conn).ExecuteNonQuery();
            }
        }

        private SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection("Data Source=" + DataSource);
            conn.Open();
            return conn;
        }

        public DataSet GetDataSet(string CommandText, CommandType CommandType, Dictionary<string, object> Parameters)
        {
            DataSet dsResult = new DataSet();
            if (CommandType == CommandType.StoredProcedure)
            {
                Trace.WriteLine("IntexReptServBLClient: 存储过程 " + CommandText + " 属于Oracle数据库，替身不执行");
                return dsResult;
            }
            using (SqliteConnection conn = Open())
            {
                new SqliteCommand("ATTACH DATABASE '" + DataSource.Replace("'", "''") + "' AS INTEX", conn).ExecuteNonQuery();
                SqliteCommand cmd = new SqliteCommand(CommandText, conn);
                foreach (KeyValuePair<string, object> parameter in Parameters)
                {
                    cmd.Parameters.Add(new SqliteParameter(":" + parameter.Key, parameter.Value));
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    dsResult.Tables.Add(ReadTable(reader));
                }
            }
            return dsResult;
        }

        /// <summary>
        /// 同Oracle的NUMBER，数字返回decimal：声明为NUMERIC的列，以及值都是数字的表达式列；其余为文本
        /// </summary>
        private DataTable ReadTable(SqliteDataReader reader)
        {
            DataTable dtResult = new DataTable();
            string[] declared = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetDataTypeName(i)).ToArray();
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
            for (int i = 0; i < reader.FieldCount; i++)
            {
                bool isNumber = declared[i] == "NUMERIC"
                    || (declared[i] == "" && rows.Any(values => values[i] is long || values[i] is double) && !rows.Any(values => values[i] is string));
                dtResult.Columns.Add(reader.GetName(i), isNumber ? typeof(decimal) : typeof(string));
            }
            foreach (object[] values in rows)
            {
                dtResult.Rows.Add(values);
            }
            return dtResult;
        }
    }
}
