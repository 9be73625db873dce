/*
 * Reads and updates the examinee list, configuration values and exam report of one SQLite task
 * database whose file path is given to the constructor. Each method opens its own SqliteHelper on
 * that path with the fixed password, runs its statements and disposes the helper on the normal
 * path, so no connection is held between calls. Upload progress is kept in the Examinees column
 * Reserve1: UpdateTaskUploadState sets it to '1', GetExistUploadSucc reads the rows marked '1',
 * and ClearUploadState resets every row to '0'. Queries hand back the first table of the returned
 * DataSet.
 */
using System;
using System.Data;
using WELLATRO.ClientModel;
using System.Collections.Generic;

namespace WELLATRO.DataAccess
{
    public class TaskDbAccess
    {
        /// <summary>
        /// Passed together with the file path to every SqliteHelper this class creates.
        /// </summary>
        private const string _Password = "DB_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Public and settable, so a new path takes effect on the next call, because each call
        /// opens a new helper from this value.
        /// </summary>
        public string _TaskDb { get; set; }
        public TaskDbAccess(string taskDbFile)
        {
            _TaskDb = taskDbFile;
        }
        /// <summary>
        /// 清空考生列表
        /// </summary>
        public void ClearExaminees()
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            string sql = "delete from examinees";
            // Removes every examinee row with no filter; the ExamReport and Configuration tables
            // are left as they are.
            conn.ExecuteNonQuery(sql);
            conn.Dispose();
        }
        /// <summary>
        /// 插入考生信息
        /// </summary>
        /// <param name="examineesInfo"></param>
        public void InsertExamineesInfo(List<ExamineesInfo> examineesInfo)
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            string sql;
            // Each row is inserted by its own statement outside a transaction, so if one insert
            // throws, the rows before it stay and the finally block still disposes the helper.
            try
            {
                foreach (ExamineesInfo examinee in examineesInfo)
                {
                    // SpeechLevel is written as the literal 0; the five placeholders take the id,
                    // name, paper code, gender and exam state from the nested Examinee object, in
                    // that order.
                    sql = "Insert into Examinees (ExamineeId,ExamineeName,PaperCode,Gender,ExamState,SpeechLevel) values (?,?,?,?,?,0)";
                    conn.ExecuteNonQuery(sql, examinee.Examinee.ExamineeId, examinee.Examinee.ExamineeName, examinee.Examinee.PaperCode, examinee.Examinee.Gender, examinee.Examinee.ExamState);
                }
            }
            finally
            {
                conn.Dispose();
            }
        }
        /// <summary>
        /// 更新考生录音上传状态
        /// </summary>
        /// <param name="studentId"></param>
        public void UpdateTaskUploadState(string studentId)
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // Marks one examinee as uploaded; an id that matches no row changes nothing.
            string sql = "Update Examinees Set Reserve1='1' Where ExamineeId=?";
            conn.ExecuteNonQuery(sql, studentId);
            conn.Dispose();
        }
        /// <summary>
        /// 获取考场的所有考生
        /// </summary>
        /// <returns></returns>
        public DataTable GetExaminees()
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // Only examinees whose ExamState equals the text '1' are returned; GetAllExaminees is
            // the same query without this filter.
            string sql = "select * from Examinees where ExamState = '1'";
            DataSet sqlds = conn.ExecuteDataset(sql);
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            return dt;
        }
        /// <summary>
        /// 获取当前考场中所有的考生信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllExaminees()
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            string sql = "select * from Examinees";
            DataSet sqlds = conn.ExecuteDataset(sql);
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            return dt;
        }

        /// <summary>
        /// 获取当前考场中所有带分页的考生信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetPageAllExaminees(string taskState, string className, int pageIndex, int pageSize)
        {
            // Holds the bound values for the optional filters, taskState first and className
            // second, which is the order their '?' markers appear in each query fragment; an empty
            // string leaves that filter and its value out.
            List<object> filterParams = new List<object>();
            if (taskState != "")
                filterParams.Add(taskState);
            if (className != "")
                filterParams.Add(className);

            // Filtered rows in descending id order, used both as the page source and again inside
            // the skip subquery of the final query.
            string sqlData = string.Format(@"SELECT *
		                                         FROM
		                                         	Examinees
                                                 WHERE
                                                   1=1
                                                    {0}
                                                    {1}   
                                                 ORDER BY ExamineeId DESC", (taskState == "" ? "" : "AND ExamState = ?"), (className == "" ? "" : "AND ClassName = ?"));

            // Total number of rows matching the same filters, exposed as the ItemCount column.
            string sqlCount = string.Format(@"SELECT count(*) AS ItemCount
	                                               FROM
	                                               	Examinees
                                                   WHERE
                                                    1=1
                                                    {0}
                                                    {1}
                                                   ORDER BY ExamineeId DESC"
                                                   , (taskState == "" ? "" : "AND ExamState = ?")
                                                   , (className == "" ? "" : "AND ClassName = ?"));

            // Pages by exclusion: the subquery takes the first (pageIndex - 1) * pageSize ids of
            // the filtered list, the outer query drops them, applies the filters again and keeps
            // the next pageSize rows. The count query yields one row and has no join condition, so
            // every result row carries the total in ItemCount. Example: pageIndex 3 and pageSize
            // 10 skip 20 ids and return rows 21 to 30; pageIndex 1 gives LIMIT 0, an empty skip
            // set, so the first 10 rows come back.
            string sql = string.Format(@"SELECT	*
                                             FROM
                                             	({0})
                                             LEFT JOIN ({1})
                                             WHERE
                                             	ExamineeId NOT IN (
                                             		SELECT
                                             			ExamineeId
                                             		FROM
                                             			({0})
                                             		LIMIT {2}
                                             	)
                                                {4}
                                                {5}
                                             ORDER BY
                                             	ExamineeId DESC
                                             LIMIT 0,
                                              {3}",
                                             sqlData,
                                             sqlCount,
                                             (pageIndex - 1) * pageSize,
                                             pageSize
                                             , (taskState == "" ? "" : "AND ExamState = ?")
                                              , (className == "" ? "" : "AND ClassName = ?")
                                             );
            // The filter markers occur four times in the final text, in sqlData, sqlCount, the
            // subquery copy of sqlData and the outer WHERE, so the filter values are repeated four
            // times in that order; with both filters set that makes eight parameters.
            List<object> allParams = new List<object>();
            for (int i = 0; i < 4; i++)
                allParams.AddRange(filterParams);
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            DataSet sqlds = conn.ExecuteDataset(sql, allParams.ToArray());
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            return dt;
        }



        /// <summary>
        /// 已上传且传输成功的学生
        /// </summary>
        /// <returns></returns>
        public DataTable GetExistUploadSucc()
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // Reserve1 = '1' is the mark written by UpdateTaskUploadState and cleared by
            // ClearUploadState.
            string sql = "select * from Examinees where Reserve1 = '1'";
            DataSet sqlds = conn.ExecuteDataset(sql);
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            return dt;
        }

        public DataTable GetExamReport()
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            string sql = "select * from ExamReport";
            DataSet sqlds = conn.ExecuteDataset(sql);
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            return dt;
        }
        /// <summary>
        /// 插入模考测试场次及考生
        /// </summary>
        /// <param name="students"></param>
        public void InsertMoKaoTask(List<StudentListDTO> students)
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // The batch row and the examinee rows are handed to ExecuteTransaction together, so
            // they are written as one transaction.
            string sql1 = @"Insert into ExamBatch (BatchNum,BatchName,BatchState,BatchType,PaperGroupID,BeginTime,EndTime,CreateTime) Values (?,?,?,?,?,?,?,?)";
            string sql2 = @"Insert into Examinees (ExamineeId, ExamineeName, Gender, ClassName, BatchNum,Activated,CardId) Values (?,?,?,?,?,?,?)";
            TransactionSQL transExamBatch = new TransactionSQL(sql1, TransactionAction.ExecuteNonQuery);
            // Uses fixed batch number 1 with state and type 0, no paper group, and the current
            // time for the begin, end and creation columns.
            transExamBatch.AppendParams(1, "模考测试场次", 0, 0, null, DateTime.Now, DateTime.Now, DateTime.Now);
            TransactionSQL transExaminees = null;
            // With an empty student list no examinee statement is built and the variable stays
            // null.
            if (students.Count > 0)
            {
                transExaminees = new TransactionSQL(sql2, TransactionAction.ExecuteNonQuery);
                foreach (StudentListDTO student in students)
                {
                    // Each examinee gets BatchNum 1, linking it to the batch row above, and
                    // Activated 1; Male maps to gender 1 and every other value to 2, and loginName
                    // fills CardId.
                    transExaminees.AppendParams
                                    (
                                        student.StudentCode,
                                        student.StudentName,
                                        student.Sex == GenderType.Male ? 1 : 2,
                                        student.ClassName,
                                        1,
                                        1,
                                        student.loginName
                                    );
                }
            }
            conn.ExecuteTransaction(transExamBatch, transExaminees);
            conn.Dispose();
        }
        /// <summary>
        /// 配置更新
        /// </summary>
        /// <param name="cfgs"></param>
        public void SetTaskConfig(Dictionary<string, string> cfgs)
        {
            // The empty check comes before the connection is opened, so nothing is left open.
            if (cfgs.Count == 0)
                return;
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // An UPDATE changes only rows whose Key already exists, so a key missing from
            // Configuration adds no row; each key is written by its own statement rather than in
            // one transaction.
            string sql = "Update Configuration Set Value=? Where Key=?";
            try
            {
                foreach (KeyValuePair<string, string> kvp in cfgs)
                    conn.ExecuteNonQuery(sql, kvp.Value, kvp.Key);
            }
            finally
            {
                conn.Dispose();
            }
        }
        public int getExamSuccCount()
        {
            int count = 0;
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            string sql = @"SELECT count(*) as count from Examinees where ExamState=1";
            DataSet sqlds = conn.ExecuteDataset(sql);
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            if (dt.Rows.Count > 0)
            {
                // count(*) without GROUP BY gives exactly one row, so this reads the number of
                // examinees with ExamState 1, which is zero when there are none.
                count = int.Parse(dt.Rows[0]["count"].ToString());
            }
            return count;
        }
        /// <summary>
        /// 获取当前所有学生的考试状态以及学生错误信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetExamRecord()
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // Returns only these four columns, for every examinee, with no filter.
            string sql = @"SELECT  ExamineeId,ExamState,PaperCode,Reserve3 from Examinees";
            DataSet sqlds = conn.ExecuteDataset(sql);
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            return dt;
        }
        /// <summary>
        /// 获取单个学生的考试记录
        /// </summary>
        /// <param name="stuId"></param>
        /// <returns></returns>
        public DataTable GetStuExamineesRecord(string stuId)
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            string sql = @"select * from Examinees where ExamineeId = ?";
            DataSet sqlds = conn.ExecuteDataset(sql, stuId);
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            return dt;
        }

        /// <summary>
        /// 清除考生上传状态返回到考前状态
        /// </summary>
        public void ClearUploadState()
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // Resets the upload mark on every examinee, so GetExistUploadSucc returns no rows
            // afterwards.
            string sql = "Update Examinees Set Reserve1='0'";
            conn.ExecuteNonQuery(sql);
            conn.Dispose();
        }
        /// <summary>
        /// 清除考号
        /// </summary>
        public void ClearExamNo()
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // Blanks CardId for every examinee; InsertMoKaoTask fills this column from the login
            // name.
            string sql = "Update Examinees Set CardId=''";
            conn.ExecuteNonQuery(sql);
            conn.Dispose();
        }
        public void DisposeDb()
        {
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            conn.Dispose();
        }

        /// <summary>
        /// 获取当前考科名称
        /// </summary>
        /// <returns></returns>
        public string GetTaskName()
        {
            string taskName=string.Empty;
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // Reads the Configuration row with Key 'TaskName'; when no such row exists the method
            // returns string.Empty.
            string sql = "select value from Configuration where Key ='TaskName'";
            DataSet sqlds = conn.ExecuteDataset(sql);
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            if (dt.Rows.Count > 0)
            {
                taskName = dt.Rows[0]["Value"].ToString();
            }
            return taskName;
        }

        /// <summary>
        /// 获取学生的试卷代码
        /// </summary>
        /// <returns></returns>
        public string GetPaperCodeByExamineeId(string studentId)
        {

            string paperCode = string.Empty;
            SqliteHelper conn = new SqliteHelper(_TaskDb, _Password);
            // Returns the PaperCode of the first matching row, or string.Empty when the id is not
            // found.
            string sql = "Select PaperCode From Examinees Where ExamineeId = ?;";
            DataSet sqlds = conn.ExecuteDataset(sql, studentId);
            DataTable dt = sqlds.Tables[0];
            conn.Dispose();
            if (dt.Rows.Count > 0)
            {
               paperCode = dt.Rows[0]["PaperCode"].ToString();
            }
            return paperCode;
        }
    }
}
