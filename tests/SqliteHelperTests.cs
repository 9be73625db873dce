/*
 * Tests SqliteHelper on a new encrypted file holding one table t, made per test with the password
 * Pwd. Count always reads through a second, separate helper, so it sees only committed rows, which
 * the transaction tests rely on. The tests cover positional ? parameters, all-or-nothing batches,
 * and how calls from another thread behave during a batch. They also cover multi-statement
 * transactions that report results in Tag, and paging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SQLite;
using System.Threading;
using WELLATRO.DataAccess;
using Xunit;

namespace WELLATRO.Tests
{
    public class SqliteHelperTests
    {
        private const string Pwd = "test-pwd";
        private readonly string _file = Files.NewPath();

        public SqliteHelperTests()
        {
            Files.Run(_file, Pwd, "CREATE TABLE t (id INTEGER, name TEXT)");
        }

        private long Count()
        {
            return Files.Count(_file, Pwd, "SELECT count(*) FROM t");
        }

        [Fact]
        public void ExecuteCallsBindParametersInOrder()
        {
            var helper = new SqliteHelper(_file, Pwd);
            // Parameters bind to the ? marks left to right, and the return value counts inserted
            // rows, 2 here.
            Assert.Equal(2, helper.ExecuteNonQuery("INSERT INTO t (id, name) VALUES (?, ?), (?, ?)", 1, "a", 2, "b"));
            DataSet ds = helper.ExecuteDataset("SELECT name FROM t WHERE id >= ? AND name <> ? ORDER BY id", 1, "a");
            Assert.Equal("b", Assert.Single(ds.Tables[0].Rows.Cast<DataRow>()).ItemArray[0]);
            Assert.Equal("a", helper.ExecuteDataRow("SELECT name FROM t WHERE id = ?", 1)["name"]);
            // No matching row gives null rather than an exception.
            Assert.Null(helper.ExecuteDataRow("SELECT name FROM t WHERE id = ?", 3));
            Assert.Equal(2L, helper.ExecuteScalar("SELECT id FROM t WHERE name = ?", "b"));
            helper.Dispose();
        }

        [Fact]
        public void AWrongPasswordDoesNotOpenTheFile()
        {
            // ThrowsAny covers a failure on the wrong password either in the constructor or in the
            // first query.
            Assert.ThrowsAny<Exception>(() =>
            {
                var helper = new SqliteHelper(_file, "wrong");
                helper.ExecuteScalar("SELECT count(*) FROM t");
            });
        }

        [Fact]
        public void BatchExecuteNoQueryWritesAllOrNothing()
        {
            var helper = new SqliteHelper(_file, Pwd);
            helper.BatchExecuteNoQuery(new List<KeyValuePair<string, object[]>>
            {
                new KeyValuePair<string, object[]>("INSERT INTO t (id, name) VALUES (?, ?)", new object[] { 1, "a" }),
                new KeyValuePair<string, object[]>("INSERT INTO t (id, name) VALUES (2, 'b')", null),
            });
            Assert.Equal(2, Count());
            Assert.ThrowsAny<Exception>(() => helper.BatchExecuteNoQuery(new List<KeyValuePair<string, object[]>>
            {
                new KeyValuePair<string, object[]>("INSERT INTO t (id, name) VALUES (?, ?)", new object[] { 3, "c" }),
                new KeyValuePair<string, object[]>("INSERT INTO missing VALUES (1)", null),
            }));
            // The failing second statement undoes the first, so the count stays 2.
            Assert.Equal(2, Count());
            helper.Dispose();
        }

        /// <summary>A SQL function that marks the batch as running and then takes a little time.</summary>
        [SQLiteFunction(Name = "pause", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class Pause : SQLiteFunction
        {
            /// <summary>
            /// Static so the other thread can wait on it; Invoke sets it as soon as the batch's
            /// first pause() runs.
            /// </summary>
            public static readonly ManualResetEventSlim Running = new ManualResetEventSlim();

            public override object Invoke(object[] args)
            {
                Running.Set();
                // Each call holds the batch for 50 ms, about half a second over ten calls, giving
                // the other thread time to attempt its insert.
                Thread.Sleep(50);
                return 0;
            }
        }

        [Fact]
        public void ACallFromAnotherThreadWaitsForARunningBatch()
        {
            SQLiteFunction.RegisterFunction(typeof(Pause));
            var helper = new SqliteHelper(_file, Pwd);
            var other = new Thread(() =>
            {
                Pause.Running.Wait();
                helper.ExecuteNonQuery("INSERT INTO t (id, name) VALUES (?, ?)", 9, "other");
            });
            other.Start();
            var batch = Enumerable.Repeat(new KeyValuePair<string, object[]>("SELECT pause()", null), 10).ToList();
            batch.Add(new KeyValuePair<string, object[]>("INSERT INTO missing VALUES (1)", null));
            // The trailing statement fails, so the whole batch rolls back.
            Assert.ThrowsAny<Exception>(() => helper.BatchExecuteNoQuery(batch));
            other.Join();
            // One row remains: the other thread's insert was neither undone with the batch nor
            // lost, so it waited until the batch had finished.
            Assert.Equal(1, Count());
            helper.Dispose();
        }

        [Fact]
        public void ExecuteTransactionRunsEachParameterSetAndRollsBackOnFailure()
        {
            var helper = new SqliteHelper(_file, Pwd);
            var insert = new TransactionSQL("INSERT INTO t (id, name) VALUES (?, ?)");
            // Each AppendParams call adds one parameter set, and the statement runs once per set,
            // inserting two rows.
            insert.AppendParams(1, "a");
            insert.AppendParams(2, "b");
            var count = new TransactionSQL("SELECT count(*) FROM t", TransactionAction.ExecuteScalar);
            var table = new TransactionSQL("SELECT name FROM t WHERE id > ?", TransactionAction.ExecuteDataset);
            table.AppendParams(1);
            var row = new TransactionSQL("SELECT name FROM t WHERE id = ?", TransactionAction.ExecuteDataRow);
            row.AppendParams(1);
            // A null entry is allowed among the statements, and the count sees the two rows
            // inserted earlier in the same transaction.
            helper.ExecuteTransaction(insert, null, count, table, row);
            // Each query leaves its result in Tag: a long for a scalar, a DataSet, or a DataRow.
            Assert.Equal(2L, count.Tag);
            Assert.Equal("b", ((DataSet)table.Tag).Tables[0].Rows[0]["name"]);
            Assert.Equal("a", ((DataRow)row.Tag)["name"]);

            var more = new TransactionSQL("INSERT INTO t (id, name) VALUES (3, 'c')");
            // The second statement fails, so the insert of 'c' is rolled back and the count stays
            // 2.
            Assert.ThrowsAny<Exception>(() => helper.ExecuteTransaction(more, new TransactionSQL("INSERT INTO missing VALUES (1)")));
            Assert.Equal(2, Count());
            helper.Dispose();
        }

        [Fact]
        public void RowsOfAnOwnTransactionShowOnlyAfterCommit()
        {
            var helper = new SqliteHelper(_file, Pwd);
            var trans = helper.BeginTransaction();
            Assert.Equal(1, helper.ExecuteNonQueryTran(trans, "INSERT INTO t (id, name) VALUES (?, ?)", 1, "a"));
            // The separate helper in Count sees nothing until the commit.
            Assert.Equal(0, Count());
            helper.CommitTransaction(trans);
            Assert.Equal(1, Count());
            helper.Dispose();
        }

        [Fact]
        public void ExecutePagerGivesThePageAndFillsTheCount()
        {
            var helper = new SqliteHelper(_file, Pwd);
            helper.ExecuteNonQuery("INSERT INTO t (id, name) VALUES (1, 'a'), (2, 'b'), (3, 'c'), (4, 'd'), (5, 'e'), (6, 'x')");
            int recordCount = -1;
            // The same parameter "x" binds to both queries; five rows differ from 'x', and page 2
            // of size 2 holds ids 3 and 4 in the table named "result".
            DataSet ds = helper.ExecutePager(ref recordCount, 2, 2, "SELECT id FROM t WHERE name <> ? ORDER BY id", "SELECT count(*) FROM t WHERE name <> ?", "x");
            Assert.Equal(5, recordCount);
            Assert.Equal(new object[] { 3L, 4L }, ds.Tables["result"].Rows.Cast<DataRow>().Select(r => r["id"]));
            helper.Dispose();
        }
    }
}
