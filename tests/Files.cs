using System;
using System.Data;
using System.IO;
using System.Linq;
using WELLATRO.DataAccess;
using Xunit;

// SqliteHelper.Dispose clears every connection pool of the process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELLATRO.Tests
{
    /// <summary>Makes database files in a temporary folder from the shipped schema scripts.</summary>
    internal static class Files
    {
        /// <summary>The password that TaskDbAccess and ResourceDbAccess open their files with.</summary>
        public const string Password = "DB_PASSWORD_PLACEHOLDER";

        public static string NewPath()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wellatro-tests");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, Guid.NewGuid().ToString("N") + ".db");
        }

        public static string Create(string script, string password)
        {
            string file = NewPath();
            Run(file, password, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", script)));
            return file;
        }

        public static void Run(string file, string password, string sql, params object[] p)
        {
            var helper = new SqliteHelper(file, password);
            helper.ExecuteNonQuery(sql, p);
            helper.Dispose();
        }

        public static long Count(string file, string password, string sql, params object[] p)
        {
            var helper = new SqliteHelper(file, password);
            object count = helper.ExecuteScalar(sql, p);
            helper.Dispose();
            return Convert.ToInt64(count);
        }

        /// <summary>The values of one column, as text, in row order.</summary>
        public static string[] Column(DataTable dt, string name)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();
        }
    }
}
