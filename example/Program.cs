/*
 * Runs a small end-to-end demo of the three data stores. Main first rebuilds each database file
 * from its schema script. It then writes and reads sample tasks, examinees and a paper group
 * through ExamInfoWellatroAccess, TaskDbAccess and ResourceDbAccess, printing each row to the
 * console and the log. The exam file uses the password held by its access object, the other two
 * the shared Password constant. LogUtil.Init comes before any output and LogUtil.Log.Close comes
 * last, so the printed lines fall between the start and end banners.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using WELLATRO.ClientModel;
using WELLATRO.DataAccess;
using WELLATRO.Logger;

namespace WELLATRO.Example
{
    /// <summary>
    /// Does the caller's part: makes the three files from the shipped scripts, sets up the log,
    /// and runs each access class on a few items.
    /// </summary>
    internal static class Program
    {
        // The password that TaskDbAccess and ResourceDbAccess open their files with.
        private const string Password = "DB_PASSWORD_PLACEHOLDER";

        private static void Main()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "data");
            LogUtil.Init("WELLATRO.Example");
            string examFile = Path.Combine(dir, "ExamInfo.db");
            string taskFile = Path.Combine(dir, "TaskDb.db");
            string resourceFile = Path.Combine(dir, "ResourceDb.db");
            // Built before its file exists only so that Create can read _pwd; the tests likewise
            // build one on a path that is never opened.
            var exam = new ExamInfoWellatroAccess(examFile);
            // Each file is deleted and recreated from its script, so every run starts from empty
            // tables and the inserts below never clash with an earlier run's rows.
            Create(examFile, exam._pwd, "ExamInfo.sql");
            Create(taskFile, Password, "TaskDb.sql");
            Create(resourceFile, Password, "ResourceDb.sql");

            exam.InsertTaskList("teacher1", new List<SyncTaskInfo> { Task("T1", "Unit test 1", "C1", "Class one"), Task("T2", "Unit test 2", "C2", "Class two") });
            // Arguments are user, window start and end as yyyy-MM-dd HH:mm, state "0" for any
            // state, no class filter, page 1 of size 10 and no name text; ItemCount on each row is
            // the total match count, not the page size.
            foreach (DataRow row in exam.GetTaskList("teacher1", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm"), DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm"), "0", "", 1, 10, "").Rows)
                Print("task {0} {1} state {2} of {3}", row["TaskId"], row["TaskName"], row["TaskState"], row["ItemCount"]);
            foreach (DataRow row in exam.GetClassListByTaskId("T1").Rows)
                Print("class of T1: {0}", row["ClassName"]);

            var tasks = new TaskDbAccess(taskFile);
            tasks.InsertExamineesInfo(new List<ExamineesInfo> { Examinee("S1", "Li Lei", 1, 0), Examinee("S2", "Han Meimei", 2, 1), Examinee("S3", "Wang Fang", 2, 1) });
            foreach (DataRow row in tasks.GetPageAllExaminees("", "", 1, 10).Rows)
                Print("examinee {0} {1} paper {2} state {3} of {4}", row["ExamineeId"], row["ExamineeName"], row["PaperCode"], row["ExamState"], row["ItemCount"]);
            tasks.SetTaskConfig(new Dictionary<string, string> { { "TaskName", "English listening" } });
            Print("task name: {0}", tasks.GetTaskName());

            var paper = new PaperList { Code = "P1", Name = "Paper one", Value = "1", CreateTime = DateTime.Now, ResourceInfos = new List<ItemResourceInfo>() };
            paper.ResourceInfos.Add(new ItemResourceInfo { ResourceId = "01", ResourceName = "question1.mp3", ResourceAnswer = "A", ReourceDuration = 30, ResourceContent = new byte[] { 1, 2, 3 } });
            paper.ResourceInfos.Add(new ItemResourceInfo { ResourceId = "02", ResourceName = "question2.mp3", ResourceAnswer = "B", ReourceDuration = 45, ResourceContent = new byte[] { 4, 5 } });
            // Resource rows get IDs prefixed with the group ID, so the two resources here are
            // stored as "1201" and "1202".
            new ResourceDbAccess(resourceFile).InsertPaperGroup(new PaperGroupInfo { ID = 12, Code = "G12", Name = "Group 12", Status = 1, PaperInfoList = new List<PaperList> { paper } });
            // length(r.Data) reports the stored byte count, 3 and 2 for the two resources.
            var resources = new SqliteHelper(resourceFile, Password);
            foreach (DataRow row in resources.ExecuteDataset("SELECT r.ID, i.ResourceName, length(r.Data) AS Size FROM Resource r JOIN ResIndex i ON i.ResourceId = r.ID").Tables[0].Rows)
                Print("resource {0} {1}, {2} bytes", row["ID"], row["ResourceName"], row["Size"]);
            resources.Dispose();

            // Close writes the end banner, so it has to come after the last Print.
            LogUtil.Log.Close();
        }

        /// <summary>Makes a new file from a shipped schema script, encrypted with its password.</summary>
        private static void Create(string file, string password, string script)
        {
            // Deleting first means the script's table creation runs on a fresh file; File.Delete
            // does nothing when the file is absent.
            File.Delete(file);
            var helper = new SqliteHelper(file, password);
            helper.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", script)));
            // Dispose also clears the connection pools, so no pooled connection keeps the new file
            // open.
            helper.Dispose();
            LogUtil.Log.InfoFormat("Created {0} from {1}", file, script);
        }

        private static void Print(string format, params object[] args)
        {
            Console.WriteLine(format, args);
            LogUtil.Log.InfoFormat(format, args);
        }

        private static SyncTaskInfo Task(string id, string name, string classId, string className)
        {
            return new SyncTaskInfo
            {
                TaskID = id, TaskName = name, TaskState = 100, TotalStuCount = 30,
                CreateTime = DateTime.Now, StartTime = DateTime.Now, EndTime = DateTime.Now.AddHours(1),
                ClassList = new List<SyncClassInfo> { new SyncClassInfo { classId = classId, className = className } },
                PaperList = new List<SyncPaperInfo> { new SyncPaperInfo { paperId = "P1", paperName = "Paper one" } },
                monitorTeachers = new List<SyncMonitorTeacher> { new SyncMonitorTeacher { userId = "teacher1", userName = "Zhang Wei", loginName = "zhangwei" } }
            };
        }

        private static ExamineesInfo Examinee(string id, string name, int gender, int state)
        {
            return new ExamineesInfo { Examinee = new Examinee { ExamineeId = id, ExamineeName = name, PaperCode = "P1", Gender = gender, ExamState = state } };
        }
    }
}
