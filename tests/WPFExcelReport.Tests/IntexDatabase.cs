using Mono.Data.Sqlite;
using System.Data.OracleClient;
using System.IO;
using System.Text;
using WPFExcelReport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPFExcelReport.Tests
{
    /// <summary>
    /// A fresh stand-in Intex database per test, seeded with plain SQL.
    /// </summary>
    public class IntexDatabase
    {
        public readonly IntexReptServBLClient proxy;
        public readonly OracleConnection OracleDB = new OracleConnection("Data Source=INTEX");

        public IntexDatabase()
        {
            // A random temp file does not exist yet, so the client builds the schema and each
            // instance starts empty.
            string file = Path.Combine(Path.GetTempPath(), "intex-" + Path.GetRandomFileName() + ".db");
            proxy = new IntexReptServBLClient(file);
        }

        public void Run(string sql)
        {
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + proxy.DataSource))
            {
                conn.Open();
                // One call may carry several statements separated by semicolons, as SeedChain
                // relies on.
                new SqliteCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>Chinese text stored the Intex way: gb2312 bytes read as ISO-8859-1, quoted for SQL.</summary>
        public static string Gb(string text)
        {
            return "'" + Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("gb2312").GetBytes(text)) + "'";
        }

        public T Collector<T>() where T : BaseFunction, new()
        {
            // The collectors share this instance's proxy, so they query the same file that Run
            // seeds.
            return new T { OracleDB = OracleDB, proxy = proxy };
        }
    }
}
