/*
 * Reads and writes exam tasks, classes, papers, monitor teachers, examinees and exam records in a
 * password-protected SQLite file whose path is given to the constructor. Each query method opens
 * its own SqliteHelper with the stored path and password, runs one or more statements, disposes
 * the helper and returns a DataTable, DataRow or plain value. Lookups embed their arguments in the
 * SQL text through SqlEscape, while most writes pass positional ? parameters, singly through
 * ExecuteNonQuery or as lists of (sql, arguments) pairs through BatchExecuteNoQuery. Task lists
 * arriving from sync go in through InsertTaskList, are rewritten by UpdateOffTaskInfo, and are
 * removed with their dependent rows by ClearOldTasks, batchOffDeleteTask or DeleteTaskById.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using WELLATRO.ClientModel;

namespace WELLATRO.DataAccess
{
    /// <summary>
    /// Keeps no connection between calls; the only state is the file path and password below, read
    /// fresh by every query method.
    /// </summary>
    public class ExamInfoWellatroAccess
    {
        /// <summary>
        /// File path handed to every SqliteHelper; because it is public, assigning a new path
        /// redirects all later calls to that database.
        /// </summary>
        public string _ExamInfo ;
        /// <summary>
        /// Password handed with the path to every SqliteHelper; it must match the one the SQLite
        /// file was created with.
        /// </summary>
        public string _pwd = "<DB_PASSWORD>";
         
        //------------------新考试环境需求--------------

        public ExamInfoWellatroAccess(string wellatroFile)
        {
            // Only records the path; the file is not opened until a query method runs.
            this._ExamInfo = wellatroFile;
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null stays null, and string.Format prints a null argument as nothing,
        /// so a null id ends up as '' in the query text.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 演练助手
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public DataRowCollection GetExamineesByTaskId(string taskId)
        {

            // Joins each examinee to its task so every row also carries TaskName, taskstate,
            // starttime and endtime; only examinees with stustate = 1 in the given task are
            // returned.
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            string comText = string.Format("SELECT em.*,ti.TaskName as TaskName,ti.taskstate as taskstate,ti.starttime as starttime,ti.endtime as endtime " +
                "FROM Examinee em join TaskInfo ti on ti.TaskId = em.TaskId where em.stustate = 1 and em.TaskId='{0}'"
                                          , SqlEscape(taskId));
             
            // The rows are taken from the first table before the helper is disposed, and that
            // collection is what the caller receives.
            DataSet ds = sqliteHelper.ExecuteDataset(comText, null);
            DataTable dt = ds.Tables[0];
            var rows = dt.Rows;
            
            sqliteHelper.Dispose();
            return rows;
        }

        /// <summary>
        /// Returns every task row with an extra ItemCount column holding the total number of tasks.
        /// </summary>
        public DataTable GetAllTaskList(){
            DataTable dt;
             
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // The subquery yields exactly one row and the join has no ON clause, so that row is
            // attached to each task: with 3 tasks, each of the 3 rows gets ItemCount 3. With no
            // tasks the result is empty rather than a single row with 0.
            string CommandText = @"select * from TaskInfo left join (select count(*) as ItemCount from TaskInfo)";
            
            DataSet ds = sqliteHelper.ExecuteDataset(CommandText, null);
            dt = ds.Tables[0];
             
            sqliteHelper.Dispose();
            return dt;
        }

        /// <summary>
        /// Returns only the ClassName column of the task's classes; GetTaskClassInfo returns every
        /// column of the same rows.
        /// </summary>
        public DataTable GetClassListByTaskId(string taskId)
        {
            DataTable dt;

            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            string CommandText = String.Format(@"SELECT ClassName FROM ClassInfo where taskId='{0}'", SqlEscape(taskId));

            DataSet ds = sqliteHelper.ExecuteDataset(CommandText, null);
            dt = ds.Tables[0];

            sqliteHelper.Dispose();
            return dt;
        }

        /// <summary>
        /// Returns only the UserName column of the monitor teachers stored for the task.
        /// </summary>
        public DataTable GetMonitorTeacherListByTaskId(string taskId)
        {
            DataTable dt;

            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            string CommandText = String.Format(@"SELECT UserName FROM MonitorTeacherInfo where taskId='{0}'", SqlEscape(taskId));

            DataSet ds = sqliteHelper.ExecuteDataset(CommandText, null);
            dt = ds.Tables[0];

            sqliteHelper.Dispose();
            return dt;
        }



        public DataTable GetPapersByTaskId(string taskId)
        {
            DataTable dt;

            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // PaperInfo rows are tied to a task through the reserved5 column, the same column
            // ClearOldTasks deletes by and GetPaperNameWithExamineeId joins on.
            string CommandText = String.Format(@"SELECT * FROM PaperInfo where reserved5='{0}'", SqlEscape(taskId));

            DataSet ds = sqliteHelper.ExecuteDataset(CommandText, null);
            dt = ds.Tables[0];

            sqliteHelper.Dispose();
            return dt;
        }


        /// <summary>
        /// 将webapi返回的任务列表插入到本地数据库
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <param name="taskJsonList">任务列表</param>
        public void InsertTaskList(string userId,List<SyncTaskInfo> taskJsonList)
        {
            // Writes each task and its classes, papers and monitor teachers; every collection on
            // each task (ClassList, PaperList, monitorTeachers) must be non-null, because foreach
            // over null throws before anything is written.
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
             
            // One list per target table; every task's child rows are gathered into the same list
            // so each table is written in a single batch call.
            List<KeyValuePair<String, object[]>> unTransaction = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction1 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction2 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction3 = new List<KeyValuePair<string, object[]>>();
             
            
            // Column order here must match the order of the values in the arrays built below,
            // because the ? placeholders are filled by position.
            String sql = "INSERT INTO TaskInfo (TaskId,TaskName,TaskState,TotalStu,CreateTime,StartTime,EndTime,UserId,ProductId,TaskType,Mac,Reserved7,usageType) VALUES ( ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            String sql1 = "INSERT INTO ClassInfo (TaskId,ClassName,SerClassId) VALUES ( ?, ?, ?)";
            String sql2 = "INSERT INTO PaperRecord (TaskId,PaperId,PaperName) VALUES ( ?, ?, ?)";
            String sql3 = "INSERT INTO MonitorTeacherInfo (UserId,UserName,LoginName,TaskId) VALUES ( ?, ?, ?, ?)";

            foreach (var taskInfo in taskJsonList)
            {   
                // The three times are stored as "yyyy-MM-dd HH:mm" text, so seconds are dropped
                // and a time of 09:05:59 is saved as 09:05. Source fields map onto differently
                // named columns: PaperTemplateCode to ProductId, SourcePlanType to TaskType,
                // ClientMac to Mac and taskTypeDesc to Reserved7. The same userId is written to
                // every task.
                KeyValuePair<String, object[]> keyval = new KeyValuePair<string, object[]>(sql, new object[] { 
                    taskInfo.TaskID,
                    taskInfo.TaskName,
                    taskInfo.TaskState,
                    taskInfo.TotalStuCount,
                    taskInfo.CreateTime.ToString("yyyy-MM-dd HH:mm"),
                    taskInfo.StartTime.ToString("yyyy-MM-dd HH:mm"),
                    taskInfo.EndTime.ToString("yyyy-MM-dd HH:mm"),
                    userId,
                    taskInfo.PaperTemplateCode,
                    taskInfo.SourcePlanType,
                    taskInfo.ClientMac,
                    taskInfo.taskTypeDesc,
                    taskInfo.usageType
                });
                unTransaction.Add(keyval);

                // Class rows store the server-side class id in SerClassId, the column GetTaskList
                // and GetClassNameById filter on.
                foreach (var classInfo in taskInfo.ClassList)
                {
                    KeyValuePair<String, object[]> keyval1 = new KeyValuePair<string, object[]>(sql1, new object[] { 

                        taskInfo.TaskID,
                        classInfo.className,
                        classInfo.classId
                    });
                    unTransaction1.Add(keyval1);
                }

                foreach (var paper in taskInfo.PaperList)
                {
                    KeyValuePair<String, object[]> keyval2 = new KeyValuePair<string, object[]>(sql2, new object[] { 

                        taskInfo.TaskID,
                        paper.paperId,
                        paper.paperName
                    });
                    unTransaction2.Add(keyval2);
                }

                // Teacher rows carry the parent TaskID as their last value, matching the TaskId
                // column at the end of sql3.
                foreach (var item in taskInfo.monitorTeachers)
                {
                    KeyValuePair<String, object[]> keyval3 = new KeyValuePair<string, object[]>(sql3, new object[] { 
                        item.userId,
                        item.userName,
                        item.loginName,
                        taskInfo.TaskID
                    });
                    unTransaction3.Add(keyval3);
                }
            }

            // Tasks are written first, then classes, papers and teachers, each table in its own
            // batch call.
            sqliteHelper.BatchExecuteNoQuery(unTransaction);
            sqliteHelper.BatchExecuteNoQuery(unTransaction1);
            sqliteHelper.BatchExecuteNoQuery(unTransaction2);
            sqliteHelper.BatchExecuteNoQuery(unTransaction3);

            sqliteHelper.Dispose();
        }

        /// <summary>
        /// 清除旧的数据
        /// </summary>
        /// <param name="oldDbTaskIdList">旧数据库的任务id</param>
        public void ClearOldTasks(List<string> oldDbTaskIdList)
        {
            // Returns before opening the database when there is nothing to delete.
            if (oldDbTaskIdList == null || oldDbTaskIdList.Count == 0) {
                return;
            }

            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);

            List<KeyValuePair<String, object[]>> unTransaction = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<string, object[]>> unTransaction1 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<string, object[]>> unTransaction2 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<string, object[]>> unTransaction3 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<string, object[]>> unTransaction4 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<string, object[]>> unTransaction5 = new List<KeyValuePair<string, object[]>>();

            // Each task id is removed from six tables: the task itself, its examinees, classes,
            // paper records and class scores by TaskId, and its PaperInfo rows by Reserved5.
            String sql = "DELETE FROM TaskInfo WHERE TaskId = ?";
            String sql1 = "DELETE FROM Examinee WHERE TaskId = ?";
            String sql2 = "DELETE FROM ClassInfo WHERE TaskId = ?";
            String sql3 = "DELETE FROM PaperRecord WHERE TaskId = ?";
            String sql4 = "DELETE FROM ClassScore WHERE TaskId = ?";
            string sql5 = "DELETE FROM PaperInfo WHERE Reserved5 = ?";

            foreach (var dbId in oldDbTaskIdList) {
                KeyValuePair<String, object[]> keyval = new KeyValuePair<string, object[]>(sql, new object[] { dbId });
                KeyValuePair<String, object[]> keyval1 = new KeyValuePair<string, object[]>(sql1, new object[] { dbId });
                KeyValuePair<String, object[]> keyval2 = new KeyValuePair<string, object[]>(sql2, new object[] { dbId });
                KeyValuePair<String, object[]> keyval3 = new KeyValuePair<string, object[]>(sql3, new object[] { dbId });
                KeyValuePair<String, object[]> keyval4 = new KeyValuePair<string, object[]>(sql4, new object[] { dbId });
                KeyValuePair<String, object[]> keyval5 = new KeyValuePair<string, object[]>(sql5, new object[] { dbId });
                unTransaction.Add(keyval);
                unTransaction1.Add(keyval1);
                unTransaction2.Add(keyval2);
                unTransaction3.Add(keyval3);
                unTransaction4.Add(keyval4);
                unTransaction5.Add(keyval5);
            }
            // Batches run table by table, each over all ids, in the order the lists were declared.
            sqliteHelper.BatchExecuteNoQuery(unTransaction);
            sqliteHelper.BatchExecuteNoQuery(unTransaction1);
            sqliteHelper.BatchExecuteNoQuery(unTransaction2);
            sqliteHelper.BatchExecuteNoQuery(unTransaction3);
            sqliteHelper.BatchExecuteNoQuery(unTransaction4);
            sqliteHelper.BatchExecuteNoQuery(unTransaction5);
            sqliteHelper.Dispose();
        }

        /// <summary>
        /// 获取指定任务的试卷
        /// </summary>
        /// <param name="taskId">任务id</param>
        public DataTable GetPaperList(String taskId)
        {
            DataTable dt;
             
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // Inner join, so a paper recorded for the task but missing from PaperInfo is left out,
            // and a PaperId present several times in PaperInfo yields one row per match. Columns
            // are renamed to PaperCode, PaperName and productId.
            string CommandText = String.Format(@"SELECT pi.PaperId as PaperCode,pi.PaperName as PaperName,pi.Productid as productId from PaperInfo pi join paperrecord pr on pr.PaperId = pi.PaperId where pr.TaskId='{0}'",SqlEscape(taskId) );
            
            DataSet ds = sqliteHelper.ExecuteDataset(CommandText, null);
            dt = ds.Tables[0];
             
            sqliteHelper.Dispose();
            return dt;
        }

        /// <summary>
        /// 获取指定任务
        /// </summary>
        /// <param name="taskId">任务id</param>
        public DataRow TaskInfoById(String taskId)
        {
            DataRow dr;
             
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            string CommandText = String.Format(@"SELECT * from taskinfo where TaskId='{0}'", SqlEscape(taskId)); 
           
            // Row selection and the no-match result are left to ExecuteDataRow.
            dr = sqliteHelper.ExecuteDataRow(CommandText, null);
            sqliteHelper.Dispose();
            return dr;
        }


        public DataTable GetStuListByTaskId(String taskId)
        {
            DataTable dt;

            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // With SELECT * and GROUP BY studentid, SQLite returns one row per student and fills
            // the other columns from one row of that student's group, so each student appears once
            // however many records they have.
            string CommandText = String.Format(@"select * from ExamineeRecord where taskid='{0}' group by studentid", SqlEscape(taskId));

            DataSet ds = sqliteHelper.ExecuteDataset(CommandText, null);
            dt = ds.Tables[0];

            sqliteHelper.Dispose();
            return dt;
        }

        public DataTable GetStudentResult(String taskId,String stuId)
        {
            DataTable dt;

            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // Returns every ExamineeRecord row of one student in one task, unlike
            // GetStuListByTaskId, which keeps one row per student.
            string CommandText = String.Format(@"select * from ExamineeRecord where taskid='{0}' and studentid='{1}'", SqlEscape(taskId), SqlEscape(stuId));

            DataSet ds = sqliteHelper.ExecuteDataset(CommandText, null);
            dt = ds.Tables[0];

            sqliteHelper.Dispose();
            return dt;
        }


        public string GetPaperNameWithExamineeId(String examineeId, String taskId)
        {
            String paperName = String.Empty;
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // PaperInfo is matched on both paperid and reserved5 = taskid, so only a paper filed
            // under the same task as the examinee counts.
            string comText = String.Format(@"SELECT ei.studentid,ei.paperid,pi.papername as papername from Examinee ei join PaperInfo pi on pi.paperid = ei.paperid and pi.reserved5=ei.taskid where ei.studentid='{0}' and ei.taskid='{1}'", SqlEscape(examineeId), SqlEscape(taskId));
            DataSet dsSchedule = sqliteHelper.ExecuteDataset(comText, null);
            DataTable dtBySchedule = dsSchedule.Tables[0];
            sqliteHelper.Dispose();
            if (dtBySchedule.Rows.Count > 0)
            {
                // Only the first match is used; a missing examinee or paper leaves the empty
                // string, and a NULL papername also yields "" because DBNull converts to an empty
                // string.
                paperName = dtBySchedule.Rows[0]["papername"].ToString();
            }
            return paperName ?? String.Empty;
        }

        /// <summary>
        /// 查询考试成功人数
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public int GetSuccStudentCount(string taskId)
        {
            int studentCount = 0;
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // COUNT(*) always returns one row, so the result is 0 when no examinee of the task has
            // stustate = 1, never an empty table.
            string comText = String.Format(@"SELECT count(*) as count from examinee where stustate=1 and taskid='{0}'", SqlEscape(taskId));
            DataSet dsSchedule = sqliteHelper.ExecuteDataset(comText, null);
            DataTable dtBySchedule = dsSchedule.Tables[0];
            sqliteHelper.Dispose();
            if (dtBySchedule.Rows.Count > 0)
            {
                studentCount = int.Parse(dtBySchedule.Rows[0]["count"].ToString());
            }
            return studentCount;
        }
         
        
        /// <summary>
        /// 查询任务列表
        /// </summary>
        public DataTable GetTaskList(string userId, string startTime, string endTime, string taskStatus, string classId, int pageIndex, int pageSize, string queryText)
        {
            // Returns one page of the user's tasks, newest CreateTime first, with every row
            // carrying ItemCount, the number of tasks that pass the filters across all pages.
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);

            // An empty classId skips both the class filter and the ClassInfo join; null is not
            // treated as empty and produces the filter SerClassId = ''.
            string classIdStr = classId != "" ? string.Format("AND ci.SerClassId = '{0}'", SqlEscape(classId)) : "";
            string joinClass = classId != "" ? "LEFT JOIN ClassInfo ci ON ci.TaskId = ti.TaskId" : "";
            // The text is matched anywhere in TaskName; SqlEscape only doubles quotes, so % and _
            // typed by the user still act as LIKE wildcards.
            string taskNameStr = queryText != "" ? string.Format("AND ti.TaskName LIKE '%{0}%'", SqlEscape(queryText)) : "";
            // A taskStatus of "0" means no status filter; any other value is compared as text with
            // TaskState.
            string taskStatusStr = taskStatus != "0" ? string.Format("AND ti.TaskState = '{0}'", SqlEscape(taskStatus)) : "";
            // Placeholders: {0}{1}{2} are the optional class, name and status filters, {3} and {4}
            // the CreateTime bounds, {5} the optional join and {6} the user. CreateTime is
            // compared as text, so the bounds should use the stored "yyyy-MM-dd HH:mm" form for
            // BETWEEN to order them correctly.
            string comText = String.Format(@"SELECT *
		                                         FROM
		                                         	TaskInfo ti
		                                         {5}
		                                         WHERE
		                                            ti.CreateTime BETWEEN '{3}' AND '{4}'
                                                    AND ti.TaskState <> 5
                                                    AND ti.UserId = '{6}'
		                                         	{0}{1}{2}
                                                 ORDER BY CreateTime DESC", classIdStr, taskNameStr, taskStatusStr, SqlEscape(startTime), SqlEscape(endTime), joinClass, SqlEscape(userId));

            // Same filters as the page query, reduced to one row with ItemCount.
            string comText2 = String.Format(@"SELECT count(*) AS ItemCount
	                                               FROM
	                                               	TaskInfo ti
	                                               {5}
	                                               WHERE
	                                                ti.CreateTime BETWEEN '{3}' AND '{4}'
                                                    AND ti.TaskState <> 5
                                                    AND ti.UserId = '{6}'
	                                               {0}{1}{2}
                                                   ORDER BY CreateTime DESC", classIdStr, taskNameStr, taskStatusStr, SqlEscape(startTime), SqlEscape(endTime), joinClass, SqlEscape(userId));
            // The count query joins without an ON clause, so its single row is attached to every
            // row. Paging skips the TaskIds found in the first (pageIndex - 1) * pageSize rows of
            // the filtered list, then keeps pageSize rows: pageIndex 3 with pageSize 10 skips 20
            // and returns rows 21 to 30. On page 1 the inner LIMIT 0 returns no ids, so nothing is
            // skipped.
            string CommandText = String.Format(
                @"SELECT		*
                                             FROM
                                             	({0})
                                             LEFT JOIN ({1})
                                             WHERE
                                             	TaskId NOT IN (
                                             		SELECT
                                             			TaskId
                                             		FROM
                                             			({0})
                                             		LIMIT {2}
                                             	)
                                             ORDER BY
                                             	createtime DESC
                                             LIMIT 0,
                                              {3}", comText, comText2, (pageIndex - 1) * pageSize, pageSize);
            DataSet ds = sqliteHelper.ExecuteDataset(CommandText, null);
            DataTable dt = ds.Tables[0];
            sqliteHelper.Dispose();
            return dt;
        }

        /// <summary>
        /// Two separate statements: the Configuration entry whose Key equals the task id gets an
        /// empty Value, then the TaskList row's status becomes 7.
        /// </summary>
        public void EndCurrentTask(string taskId)
        {
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            String sqlStr = @"Update Configuration Set Value='' Where Key='{0}'";
            String sqlStr1 = @"Update TaskList set status=7 where TaskId='{0}'";
            sqliteHelper.ExecuteNonQuery(string.Format(sqlStr, SqlEscape(taskId)));
            sqliteHelper.ExecuteNonQuery(string.Format(sqlStr1, SqlEscape(taskId)));
            sqliteHelper.Dispose();
        }

        /// <summary>
        /// 插入新的考试任务记录
        /// </summary>
        /// <param name="taskRecord">任务记录模型</param>
        public void InsertTaskRecord(TaskInfo taskRecord)
        {
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);

            // Writes to TaskList, a different table from the TaskInfo rows managed by the sync
            // methods above.
            String sqlCommand = @"Insert Into TaskList (ManagerCenterId, TaskId, TaskName, TaskDate, TaskPath, 
            ExamMachineCount, ExamineeCount, Type, PaperStatus) Values (?,?,?,?,?,?,?,?,?)";

            // TaskDate is the current local time in the current culture's default format, TaskPath
            // is always empty, the two counts go through Convert.ToInt32 and PaperStatus is stored
            // as 1 or 0. Argument order must follow the column list.
            sqliteHelper.ExecuteNonQuery(sqlCommand, taskRecord.ManagerCenterId, taskRecord.TaskId, taskRecord.TaskName, DateTime.Now.ToString(),
                                           string.Empty, Convert.ToInt32(taskRecord.ExamMachineCount), Convert.ToInt32(taskRecord.ExamineeCount),
                                           taskRecord.Type, taskRecord.PaperStatus ? 1 : 0);
            sqliteHelper.Dispose();
        }

        /// <summary>
        /// 获取考试任务记录
        /// </summary>
        /// <param name="taskId">任务id</param>
        /// <returns>返回任务记录实体列表</returns>
        public DataTable GetTaskRecordById(string taskId)
        {
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            String sqlCommand = "select * from TaskList";
            // A null or empty taskId drops the WHERE clause and returns every TaskList row.
            if (!string.IsNullOrEmpty(taskId))
            {
                sqlCommand += string.Format(" where TaskId='{0}'", SqlEscape(taskId));
            }
            DataSet dsStudentTask = sqliteHelper.ExecuteDataset(sqlCommand, null);
            DataTable dtTask = dsStudentTask.Tables[0];
            sqliteHelper.Dispose();
            return dtTask;
        }

        /// <summary>
        /// 更新考试任务记录
        /// </summary>
        /// <param name="taskRecord">任务记录实体</param>
        public void UpdateTaskRecord(TaskInfo taskRecord)
        {
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // TaskId is the last placeholder, so it goes last among the arguments below and
            // selects the row to change.
            String strUpdateText = @"Update TaskList Set ManagerCenterId=?, TaskName=?, TaskDate=?, TaskPath=?, 
            ExamMachineCount=?, ExamineeCount=?, Type=?, PaperStatus=? where TaskId=?";
            // Every update also resets TaskDate to the current time and TaskPath to an empty
            // string, the same values InsertTaskRecord writes.
            sqliteHelper.ExecuteNonQuery(strUpdateText, taskRecord.ManagerCenterId, taskRecord.TaskName, DateTime.Now.ToString(),
                                           string.Empty, Convert.ToInt32(taskRecord.ExamMachineCount), Convert.ToInt32(taskRecord.ExamineeCount),
                                           taskRecord.Type, taskRecord.PaperStatus ? 1 : 0, taskRecord.TaskId);
            sqliteHelper.Dispose();
        }


        public void UpdateOffTaskState(string taskId, int taskState) {
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // The state is written inside quotes, so an int such as 3 is stored as the text '3';
            // GetHisTaskIdListByState likewise compares TaskState with a quoted value.
            String strUpdateText = @"Update TaskInfo set TaskState='{0}' where TaskId='{1}'";
            sqliteHelper.ExecuteNonQuery(string.Format(strUpdateText,taskState, SqlEscape(taskId)));
            sqliteHelper.Dispose();	
        }

        /// <summary>
        /// 批量更新线下任务状态
        /// </summary>
        /// <param name="updateTaskStateDic">任务id和任务状态字典</param>
        public void batchUpdateOffTaskState(string userId, Dictionary<string,int> updateTaskStateDic) {
            // Each dictionary entry is TaskId to new state; besides the state, every listed task
            // is reassigned to userId.
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);

            List<KeyValuePair<String, object[]>> unTransaction = new List<KeyValuePair<string, object[]>>();
            // Placeholder order is state, user, then task id, matching the value array built
            // below.
            String taskStatusSql = @"Update TaskInfo set TaskState=?,UserId=? where TaskId = ?";

            foreach (var item in updateTaskStateDic)
            {
                KeyValuePair<String, object[]> keyval = new KeyValuePair<string, object[]>(taskStatusSql, 
                    new object[] { item.Value,userId, item.Key });
                unTransaction.Add(keyval);
            }
            sqliteHelper.BatchExecuteNoQuery(unTransaction);
            sqliteHelper.Dispose();
        }

        /// <summary>
        /// 更新线下考试任务信息
        /// </summary>
        /// <param name="userId">当前登录的用户id</param>
        /// <param name="taskInfolst">任务列表</param>
        public void UpdateOffTaskInfo(string userId,List<SyncTaskInfo> taskInfolst) {
            // Rewrites each task row, then replaces its classes, papers and monitor teachers by
            // deleting all old child rows and inserting the new ones.
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);

            // The list numbers do not follow run order: 1 holds task updates, 2, 6 and 7 the
            // class, paper and teacher deletes, and 3, 4 and 5 the class, paper and teacher
            // inserts.
            List<KeyValuePair<String, object[]>> unTransaction1 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction2 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction3 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction4 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction5 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction6 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction7 = new List<KeyValuePair<string, object[]>>();

            // TaskState, CreateTime and usageType are not in this statement, so those columns keep
            // their stored values.
            String taskInfoSql = @"Update TaskInfo set TaskName = ?,TotalStu = ?,ProductId = ?,Mac =?,StartTime=?,EndTime=?,UserId=?,TaskType=?,Reserved7=? where TaskId = ?";
            String taskClassSql = @"delete from ClassInfo where TaskId = ?";
            String taskPaperSql = @"delete from PaperRecord where TaskId = ?";
            string taskTeacherSql = @"delete from MonitorTeacherInfo where TaskId = ?";
            String classSql = @"INSERT INTO ClassInfo (TaskId,ClassName,SerClassId) VALUES ( ?, ?, ?)";
            String paperSql = @"INSERT INTO PaperRecord (TaskId,PaperId,PaperName) VALUES (?, ?, ?)";
            string teacherSql = @"INSERT INTO MonitorTeacherInfo (UserId,UserName,LoginName,TaskId) VALUES (?, ?, ?, ?)";
            foreach (var taskInfo in taskInfolst)
            {   
                // Same field-to-column mapping as InsertTaskList, with TaskID moved to the end to
                // fill the WHERE placeholder.
                KeyValuePair<String, object[]> keyval = new KeyValuePair<string, object[]>(taskInfoSql, new object[] { 
                    taskInfo.TaskName,
                    taskInfo.TotalStuCount,
                    taskInfo.PaperTemplateCode,
                    taskInfo.ClientMac,
                    taskInfo.StartTime.ToString("yyyy-MM-dd HH:mm"),
                    taskInfo.EndTime.ToString("yyyy-MM-dd HH:mm"),
                    userId,
                    taskInfo.SourcePlanType,
                    taskInfo.taskTypeDesc,
                    taskInfo.TaskID
                });
                KeyValuePair<String, object[]> keyval1 = new KeyValuePair<string, object[]>(taskClassSql, new object[] { 
                    taskInfo.TaskID
                });
                KeyValuePair<String, object[]> keyval2 = new KeyValuePair<string, object[]>(taskPaperSql, new object[] { 
                    taskInfo.TaskID
                });
                KeyValuePair<String, object[]> keyval3 = new KeyValuePair<string, object[]>(taskTeacherSql, new object[] { 
                    taskInfo.TaskID
                });
                // As in InsertTaskList, ClassList, PaperList and monitorTeachers must be non-null
                // for every task.
                foreach (var classInfo in taskInfo.ClassList) {
                    KeyValuePair<String, object[]> cKeyval = new KeyValuePair<string, object[]>(classSql, new object[] { 
                        taskInfo.TaskID,
                        classInfo.className,
                        classInfo.classId
                    });
                    unTransaction3.Add(cKeyval);
                }
                foreach (var paperInfo in taskInfo.PaperList) {
                    KeyValuePair<String, object[]> pKeyval = new KeyValuePair<string, object[]>(paperSql, new object[] { 
                        taskInfo.TaskID,
                        paperInfo.paperId,
                        paperInfo.paperName
                    });
                    unTransaction4.Add(pKeyval);
                }
                foreach (var teacher in taskInfo.monitorTeachers)
                {
                    KeyValuePair<String, object[]> pKeyval = new KeyValuePair<string, object[]>(teacherSql, new object[] { 
                        teacher.userId,
                        teacher.userName,
                        teacher.loginName,
                        taskInfo.TaskID
                    });
                    unTransaction5.Add(pKeyval);
                }
                    
                unTransaction1.Add(keyval);
                unTransaction2.Add(keyval1);
                unTransaction6.Add(keyval2);
                unTransaction7.Add(keyval3);
            }

            // All deletes run before any insert; if the inserts ran first, the deletes would wipe
            // the rows just added. Child rows are inserted even for a task id with no TaskInfo
            // row, since the update simply matches nothing, and a task listed twice gets its
            // children inserted twice.
            sqliteHelper.BatchExecuteNoQuery(unTransaction1);
            sqliteHelper.BatchExecuteNoQuery(unTransaction2);
            sqliteHelper.BatchExecuteNoQuery(unTransaction6);
            sqliteHelper.BatchExecuteNoQuery(unTransaction7);
            sqliteHelper.BatchExecuteNoQuery(unTransaction3);
            sqliteHelper.BatchExecuteNoQuery(unTransaction4);
            sqliteHelper.BatchExecuteNoQuery(unTransaction5);

            sqliteHelper.Dispose();
        }

        //根据状态为完成为状态的任务Id
        public DataTable GetHisTaskIdListByState()
        {
            DataTable dt;
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // TaskState is compared as text with '300'.
            string CommandText = "select TaskId from TaskInfo where  TaskState='300'";
            DataSet ds = sqliteHelper.ExecuteDataset(CommandText, null);
            dt = ds.Tables[0];
            sqliteHelper.Dispose();
            return dt;
        }

        /// <summary>
        /// 根据任务Id删除任务记录
        /// </summary>
        /// <param name="taskId">任务id</param>
        public void DeleteTaskById(string taskId)
        {
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // Removes the task and its ClassInfo and PaperRecord rows with three separate
            // statements, each using the escaped id in a quoted literal.
            String sqlRealCommand = @"delete from TaskInfo where TaskId='{0}'";
            String sqlClassCommand = @"delete from ClassInfo where TaskId='{0}'";
            String sqlPaperCommand = @"delete from PaperRecord where TaskId='{0}'";
            sqliteHelper.ExecuteNonQuery(string.Format(sqlRealCommand, SqlEscape(taskId)));
            sqliteHelper.ExecuteNonQuery(string.Format(sqlClassCommand, SqlEscape(taskId)));
            sqliteHelper.ExecuteNonQuery(string.Format(sqlPaperCommand, SqlEscape(taskId)));
            sqliteHelper.Dispose();
        }


        /// <summary>
        /// 批量删除本地任务
        /// </summary>
        /// <param name="taskIds">任务id</param>
        public void batchOffDeleteTask(List<string> taskIds)
        {
            // Returns before opening the database when the list is null or empty.
            if (taskIds == null || taskIds.Count == 0)
            {
                return;
            }

            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);

            List<KeyValuePair<String, object[]>> unTransaction = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction1 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction2 = new List<KeyValuePair<string, object[]>>();
            List<KeyValuePair<String, object[]>> unTransaction3 = new List<KeyValuePair<string, object[]>>();
            // sql1 targets ClassInfo and sql2 PaperRecord despite the declaration order; the
            // batches run TaskInfo, ClassInfo, PaperRecord, then MonitorTeacherInfo.
            String sql = "DELETE FROM TaskInfo WHERE TaskId = ?";
            String sql2 = "DELETE FROM PaperRecord WHERE TaskId = ?";
            String sql1 = "DELETE FROM ClassInfo WHERE TaskId = ?";
            String sql3 = "DELETE FROM MonitorTeacherInfo WHERE TaskId = ?";
            foreach (var taskId in taskIds)
            {
                KeyValuePair<String, object[]> keyval = new KeyValuePair<string, object[]>(sql
                    , new object[] { 
                        taskId
                });
                KeyValuePair<String, object[]> keyval1 = new KeyValuePair<string, object[]>(sql1
                    , new object[] { 
                        taskId
                });
                KeyValuePair<String, object[]> keyval2 = new KeyValuePair<string, object[]>(sql2
                    , new object[] { 
                        taskId
                });
                KeyValuePair<String, object[]> keyval3 = new KeyValuePair<string, object[]>(sql3
                    , new object[] { 
                        taskId
                });

                unTransaction.Add(keyval);
                unTransaction1.Add(keyval1);
                unTransaction2.Add(keyval2);
                unTransaction3.Add(keyval3);
            }
            sqliteHelper.BatchExecuteNoQuery(unTransaction);
            sqliteHelper.BatchExecuteNoQuery(unTransaction1);
            sqliteHelper.BatchExecuteNoQuery(unTransaction2);
            sqliteHelper.BatchExecuteNoQuery(unTransaction3);

            sqliteHelper.Dispose();
        }

        /// <summary>
        /// 根据任务Id获取本地任务的试卷信息
        /// </summary>
        /// <param name="taskId">任务id</param>
        public DataTable GetTaskPaperByTaskId(string taskId)
        {
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // Returns the raw PaperRecord rows stored by the sync methods, without the PaperInfo
            // join used by GetPaperList.
            String sqlRealCommand = @"select * from PaperRecord where TaskId = '{0}'";
            DataSet ds = sqliteHelper.ExecuteDataset(string.Format(sqlRealCommand, SqlEscape(taskId)), null);
            DataTable dt = ds.Tables[0];
            sqliteHelper.Dispose();
            return dt;
        }

        /// <summary>
        /// 根据任务id获取本地该任务所含试卷的班级
        /// </summary>
        /// <param name="taskId">任务id</param>
        public DataTable GetTaskClassInfo(string taskId)
        {
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // Returns every ClassInfo column for the task, including SerClassId, which
            // GetClassListByTaskId leaves out.
            String sqlRealCommand = @"select * from ClassInfo where TaskId = '{0}'";
            DataSet ds = sqliteHelper.ExecuteDataset(string.Format(sqlRealCommand, SqlEscape(taskId)), null);
            DataTable dt = ds.Tables[0];
            sqliteHelper.Dispose();
            return dt;
        }

        public string GetLocalUploadPath(string taskId)
        {
            string uploadPath = string.Empty;
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            string comText = string.Format(@"Select UploadPath From TaskInfo Where TaskId = '{0}'", SqlEscape(taskId));
            DataSet dsBySchedule = sqliteHelper.ExecuteDataset(comText, null);
            DataTable dtBySchedule = dsBySchedule.Tables[0];
            sqliteHelper.Dispose();
            if (dtBySchedule.Rows.Count > 0)
            {
                // An unknown task leaves the empty string, and a NULL UploadPath also yields ""
                // because DBNull converts to an empty string.
                uploadPath = dtBySchedule.Rows[0]["UploadPath"].ToString();
            }
            return uploadPath;
        }

        public void SetLocalUploadPath(string taskId, string uploadPath)
        {
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // A null uploadPath is escaped to null and formatted as nothing, so the column is set
            // to the empty string rather than NULL; an unknown taskId changes no row.
            String updateCommand = @"Update TaskInfo set UploadPath='{0}' where TaskId='{1}'";
            sqliteHelper.ExecuteNonQuery(string.Format(updateCommand, SqlEscape(uploadPath), SqlEscape(taskId)));
            sqliteHelper.Dispose();	
        }

        #region 班级

        public string GetClassNameById(string classId, string taskId)
        {
            string className = "";
            SqliteHelper sqliteHelper = new SqliteHelper(_ExamInfo, _pwd);
            // classId is matched against SerClassId, the server class id stored by the sync
            // methods, not a local row id; only the first match is used and "" is returned when
            // none exists.
            string comText = string.Format(@"select ClassName from ClassInfo Where SerClassId ='{0}' And TaskId='{1}'", SqlEscape(classId), SqlEscape(taskId));
            DataSet dsBySchedule = sqliteHelper.ExecuteDataset(comText, null);
            DataTable dtBySchedule = dsBySchedule.Tables[0];
            sqliteHelper.Dispose();
            if (dtBySchedule.Rows.Count > 0)
            {
                className = dtBySchedule.Rows[0]["ClassName"].ToString();
            }
            return className;
        }

        #endregion
    }



}
