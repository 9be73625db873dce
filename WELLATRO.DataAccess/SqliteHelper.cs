/*
 * Wraps one SQLite connection, opened in the constructor, behind helpers that run text SQL with
 * positional parameters and return a DataSet, a first row, a scalar or an affected-row count. Each
 * method that runs SQL does so under one lock shared by every instance, so statements from
 * different helpers never interleave. The simple calls share PrepareCommand for setup, while
 * ExecuteTransaction builds its own commands from TransactionSQL items, runs them in one
 * transaction and hands results back through each item's Tag. Dispose releases the connection and
 * clears the connection pools.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Collections;

namespace WELLATRO.DataAccess
{
    public class SqliteHelper : IDisposable
    {
        private SQLiteConnection _connection;
        /// <summary>
        /// Static, so it serializes calls across all SqliteHelper instances in the process, not
        /// just calls on one helper.
        /// </summary>
        private static object dblocker = new object();

        /// <summary>
        /// The connection is opened before the constructor returns, so later calls normally find it
        /// open. A null or empty pwd skips SetPassword.
        /// </summary>
        public SqliteHelper(string filePath, string pwd)
        {
            var builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = filePath;
            builder.Pooling = true;
            _connection = new SQLiteConnection(builder.ToString());
            if (!string.IsNullOrEmpty(pwd))
                _connection.SetPassword(pwd);
            if (_connection.State != ConnectionState.Open)
                _connection.Open();
        }

        /// <summary>
        /// Callers must hold dblocker. The command runs with a 30-second timeout on the shared
        /// connection, and the connection is reopened if it is not open.
        /// </summary>
        private void PrepareCommand(SQLiteCommand cmd, string cmdText, params object[] p)
        {
            if (_connection.State != ConnectionState.Open)
                _connection.Open();
            // BatchExecuteNoQuery reuses one command for every statement, so without this clear
            // each statement would also carry the earlier statements' parameters.
            cmd.Parameters.Clear();
            cmd.Connection = _connection;
            cmd.CommandText = cmdText;
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 30;
            if (p != null)
            {
                foreach (var item in p)
                {
                    // The parameters are unnamed, so they bind by position: the first value in p
                    // fills the first placeholder, and so on.
                    cmd.Parameters.AddWithValue(string.Empty, item);
                }
            }
        }

        /// <summary>
        /// Fills a new DataSet with every result table the SQL produces. It returns an empty
        /// DataSet rather than null when nothing comes back.
        /// </summary>
        public DataSet ExecuteDataset(string cmdText, params object[] p)
        {
            var ds = new DataSet();
            using (var cmd = new SQLiteCommand())
            {
                lock (dblocker)
                {
                    PrepareCommand(cmd, cmdText, p);
                    var da = new SQLiteDataAdapter(cmd);
                    da.Fill(ds);
                }
                return ds;
            }
        }
        /// <summary>
        /// Runs through ExecuteDataset and returns the first row of the first table, or null when
        /// there is no table or the table has no rows.
        /// </summary>
        public DataRow ExecuteDataRow(string cmdText, params object[] p)
        {
            var ds = ExecuteDataset(cmdText, p);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            return null;
        }
        public int ExecuteNonQuery(string cmdText, params object[] p)
        {
            using (var cmd = new SQLiteCommand())
            {
                lock (dblocker)
                {
                    PrepareCommand(cmd, cmdText, p);
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs every statement in the list, in order, inside one transaction. Either all of them
        /// are committed or, on the first exception, all are rolled back and the exception is
        /// rethrown.
        /// </summary>
        public void BatchExecuteNoQuery(List<KeyValuePair<string, object[]>> cmdTexts)
        {
            // The lock covers the whole batch, as in ExecuteTransaction, so no other locked call on
            // this helper runs statements inside its transaction.
            lock (dblocker)
            {
                SQLiteTransaction sqt = null;
                try
                {
                    if (_connection.State != ConnectionState.Open)
                        _connection.Open();
                    sqt = _connection.BeginTransaction();
                    using (var cmd = new SQLiteCommand())
                    {
                        foreach (var item in cmdTexts)
                        {
                            // A null or empty argument array runs the statement with no
                            // parameters.
                            if (item.Value == null || item.Value.Length == 0)
                                PrepareCommand(cmd, item.Key);
                            else
                                PrepareCommand(cmd, item.Key, item.Value);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    sqt.Commit();
                }
                catch
                {
                    if (sqt != null)
                        sqt.Rollback();
                    throw;
                }
                finally
                {
                    if (sqt != null)
                        sqt.Dispose();
                }
            }
        }

        /// <summary>
        /// The caller owns trans, for example one from BeginTransaction, and must commit or roll it
        /// back. The transaction is attached after PrepareCommand because PrepareCommand only sets
        /// the connection.
        /// </summary>
        public int ExecuteNonQueryTran(SQLiteTransaction trans, string cmdText, params object[] p)
        {
            using (var cmd = new SQLiteCommand())
            {
                lock (dblocker)
                {
                    PrepareCommand(cmd, cmdText, p);
                    cmd.Transaction = trans;
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public object ExecuteScalar(string cmdText, params object[] p)
        {
            using (var cmd = new SQLiteCommand())
            {
                lock (dblocker)
                {
                    PrepareCommand(cmd, cmdText, p);
                    return cmd.ExecuteScalar();
                }
            }
        }
        /// <summary>
        /// Passing a negative recordCount runs countText first and writes the total back through
        /// the ref. Any value of zero or more is kept as is, so a caller can pass the total it
        /// already knows when it asks for later pages.
        /// </summary>
        public DataSet ExecutePager(ref int recordCount, int pageIndex, int pageSize, string cmdText, string countText, params object[] p)
        {
            if (recordCount < 0)
                recordCount = int.Parse(ExecuteScalar(countText, p).ToString());
            var ds = new DataSet();
            using (var cmd = new SQLiteCommand())
            {
                lock (dblocker)
                {
                    PrepareCommand(cmd, cmdText, p);
                    var da = new SQLiteDataAdapter(cmd);
                    // pageIndex starts at 1. With pageIndex 3 and pageSize 20, Fill skips the
                    // first 40 rows and keeps rows 41 to 60 in a table named "result". The SQL
                    // still reads the skipped rows.
                    da.Fill(ds, (pageIndex - 1) * pageSize, pageSize, "result");
                }
            }
            return ds;
        }

        /// <summary>
        /// 事务处理
        /// </summary>
        /// <param name="tranSQLs"></param>
        public void ExecuteTransaction(params TransactionSQL[] tranSQLs)
        {
            // The lock is held for the whole transaction, so no other locked call slips a
            // statement in between the items.
            lock (dblocker)
            {
                using (var trans = _connection.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in tranSQLs)
                        {
                            if (item == null)
                                continue;

                            // An item with several parameter sets runs its SQL once per set, in
                            // the order they were appended. A null set runs the SQL with no
                            // parameters.
                            if (item.Params.Count > 0)
                            {
                                foreach (var param in item.Params)
                                {
                                    using (SQLiteCommand cmd = _connection.CreateCommand())
                                    {
                                        cmd.Transaction = trans;
                                        cmd.CommandText = item.SQL;
                                        cmd.CommandType = CommandType.Text;
                                        cmd.CommandTimeout = 30;
                                        cmd.Parameters.Clear();
                                        if (param != null)
                                        {
                                            foreach (var p in param)
                                            {
                                                cmd.Parameters.AddWithValue(string.Empty, p);
                                            }
                                        }
                                        switch (item.Action)
                                        {
                                            case TransactionAction.ExecuteDataset:
                                                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                                                {
                                                    var ds = new DataSet();
                                                    da.Fill(ds);
                                                    // Each run overwrites Tag, so an item with three
                                                    // parameter sets ends up holding only the result of
                                                    // the third run.
                                                    item.Tag = ds;
                                                }
                                                break;
                                            case TransactionAction.ExecuteDataRow:
                                                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                                                {
                                                    var ds = new DataSet();
                                                    da.Fill(ds);
                                                    // When the query returns no rows, Tag keeps whatever
                                                    // it held before, which is null for a new item.
                                                    if (ds.Tables[0].Rows.Count > 0)
                                                        item.Tag = ds.Tables[0].Rows[0];
                                                }
                                                break;
                                            case TransactionAction.ExecuteScalar:
                                                item.Tag = cmd.ExecuteScalar();
                                                break;
                                            default:
                                                cmd.ExecuteNonQuery();
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An item with no parameter sets runs its SQL exactly once,
                                // without parameters.
                                using (SQLiteCommand cmd = _connection.CreateCommand())
                                {
                                    cmd.Transaction = trans;
                                    cmd.CommandText = item.SQL;
                                    cmd.CommandType = CommandType.Text;
                                    cmd.CommandTimeout = 30;
                                    cmd.Parameters.Clear();
                                    switch (item.Action)
                                    {
                                        case TransactionAction.ExecuteDataset:
                                            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                                            {
                                                var ds = new DataSet();
                                                da.Fill(ds);
                                                item.Tag = ds;
                                            }
                                            break;
                                        case TransactionAction.ExecuteDataRow:
                                            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                                            {
                                                var ds = new DataSet();
                                                da.Fill(ds);
                                                if (ds.Tables[0].Rows.Count > 0)
                                                    item.Tag = ds.Tables[0].Rows[0];
                                            }
                                            break;
                                        case TransactionAction.ExecuteScalar:
                                            item.Tag = cmd.ExecuteScalar();
                                            break;
                                        default:
                                            cmd.ExecuteNonQuery();
                                            break;
                                    }
                                }
                            }
                        }
                        trans.Commit();
                    }
                    catch
                    {
                        // Any failure undoes every item's work. Tags already set on earlier items
                        // stay set, even though their changes were rolled back.
                        trans.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// 开启事务处理
        /// </summary>
        /// <returns>SQLiteTransaction对象</returns>
        public SQLiteTransaction BeginTransaction()
        {
            // The caller owns the returned transaction and must end it, for example through
            // CommitTransaction. The transaction is not guarded by dblocker.
            return this._connection.BeginTransaction();
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        /// <param name="sqt">SQLiteTransaction对象</param>
        public void CommitTransaction(SQLiteTransaction sqt)
        {
            // A null transaction is ignored, so nothing happens.
            if (sqt != null)
                sqt.Commit();
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                // This drops the pooled handle for this connection before disposing it.
                // ClearAllPools below then empties every pool in the process, including pools used
                // by other helpers.
                SQLiteConnection.ClearPool(_connection);
                _connection.Dispose();
            }
            // Setting the field to null makes any later call on this helper, other than Dispose,
            // fail.
            _connection = null;
            SQLiteConnection.ClearAllPools();
            GC.Collect();
        }
    }

    /// <summary>
    /// One unit of work for ExecuteTransaction: the SQL text, what to do with it, the argument sets
    /// to run it with, and a slot for the result.
    /// </summary>
    public class TransactionSQL
    {
        public string SQL { get; private set; }

        /// <summary>
        /// ExecuteTransaction fills this with a DataSet, a DataRow or a scalar, depending on
        /// Action. It stays untouched for non-query actions.
        /// </summary>
        public object Tag { get; set; }

        public TransactionAction Action { get; private set; }

        /// <summary>
        /// Each element is one full set of positional arguments. An empty list means the SQL runs
        /// once with no arguments.
        /// </summary>
        private List<IEnumerable<object>> _params = new List<IEnumerable<object>>();

        /// <param name="sql">要执行的sql语句</param>
        /// <param name="action">对应的动作</param>
        public TransactionSQL(string sql, TransactionAction action = TransactionAction.ExecuteNonQuery)
        {
            this.SQL = sql;
            this.Action = action;
        }

        public List<IEnumerable<object>> Params
        {
            get { return _params; }
            private set { _params = value; }
        }
        /// <summary>
        /// Adds one argument set, so each call adds one more execution of SQL when the transaction
        /// runs.
        /// </summary>
        public void AppendParams(params Object[] args)
        {
            this.Params.Add(args);
        }
    }
}
