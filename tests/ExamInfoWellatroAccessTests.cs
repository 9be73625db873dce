/*
 * Tests ExamInfoWellatroAccess against a fresh ExamInfo database built from its schema script for
 * each test. The Task helper derives every dependent field from the task ID, so expectations such
 * as "Paper T1" or "Proctor T2" follow from the ID alone. Each test inserts through the access
 * class and then checks results in one of two ways. It uses the class's read methods, or it counts
 * rows directly with Run and Count, which open their own SqliteHelper with the same password.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WELLATRO.ClientModel;
using WELLATRO.DataAccess;
using Xunit;

namespace WELLATRO.Tests
{
    public class ExamInfoWellatroAccessTests
    {
        private readonly ExamInfoWellatroAccess _access;
        private readonly string _file;

        public ExamInfoWellatroAccessTests()
        {
            // An access object on a dummy path is made only to read the password the real file
            // must be encrypted with; xUnit builds a new instance per test, so each test gets its
            // own file.
            _file = Files.Create("ExamInfo.sql", new ExamInfoWellatroAccess("unused")._pwd);
            _access = new ExamInfoWellatroAccess(_file);
        }

        /// <summary>
        /// Every class ID c becomes a class named "Class c"; the paper code is "P-" plus the ID and
        /// the proctor name is "Proctor " plus the ID.
        /// </summary>
        private static SyncTaskInfo Task(string id, string name, int state, DateTime created, params string[] classIds)
        {
            return new SyncTaskInfo
            {
                TaskID = id, TaskName = name, TaskState = state, TotalStuCount = 30,
                CreateTime = created, StartTime = created, EndTime = created.AddHours(1),
                PaperTemplateCode = "P-" + id, SourcePlanType = "1", ClientMac = "mac", taskTypeDesc = "desc", usageType = "0",
                ClassList = classIds.Select(c => new SyncClassInfo { classId = c, className = "Class " + c }).ToList(),
                PaperList = new List<SyncPaperInfo> { new SyncPaperInfo { paperId = "P-" + id, paperName = "Paper " + id } },
                monitorTeachers = new List<SyncMonitorTeacher> { new SyncMonitorTeacher { userId = "m-" + id, userName = "Proctor " + id, loginName = "p" + id } }
            };
        }

        private void InsertTwoTasks()
        {
            // T1 has state 100 and classes C1 and C2; T2 has state 300, class C1 only, and is
            // created a day later.
            var created = new DateTime(2026, 3, 1, 8, 0, 0);
            _access.InsertTaskList("u1", new List<SyncTaskInfo> { Task("T1", "First", 100, created, "C1", "C2"), Task("T2", "Second", 300, created.AddDays(1), "C1") });
        }

        private long Count(string sql, params object[] p)
        {
            return Files.Count(_file, _access._pwd, sql, p);
        }

        private void Run(string sql, params object[] p)
        {
            Files.Run(_file, _access._pwd, sql, p);
        }

        [Fact]
        public void InsertTaskListWritesTasksWithTheirClassesPapersAndProctors()
        {
            InsertTwoTasks();
            DataTable all = _access.GetAllTaskList();
            Assert.Equal(new[] { "T1", "T2" }, Files.Column(all, "TaskId"));
            // ItemCount repeats the total row count, 2, on every row.
            Assert.Equal(new[] { "2", "2" }, Files.Column(all, "ItemCount"));
            DataRow t1 = _access.TaskInfoById("T1");
            Assert.Equal("First", t1["TaskName"]);
            // The creation time comes back as text cut to the minute.
            Assert.Equal("2026-03-01 08:00", t1["CreateTime"]);
            Assert.Equal("u1", t1["UserId"]);
            Assert.Null(_access.TaskInfoById("none"));
            Assert.Equal(new[] { "Class C1", "Class C2" }, Files.Column(_access.GetClassListByTaskId("T1"), "ClassName"));
            Assert.Equal(new[] { "C1" }, Files.Column(_access.GetTaskClassInfo("T2"), "SerClassId"));
            Assert.Equal("Class C2", _access.GetClassNameById("C2", "T1"));
            // C2 belongs to T1 only, so asking for it under T2 gives an empty string rather than
            // null.
            Assert.Equal("", _access.GetClassNameById("C2", "T2"));
            Assert.Equal(new[] { "Proctor T2" }, Files.Column(_access.GetMonitorTeacherListByTaskId("T2"), "UserName"));
            Assert.Equal(new[] { "Paper T1" }, Files.Column(_access.GetTaskPaperByTaskId("T1"), "PaperName"));
        }

        [Fact]
        public void GetTaskListFiltersAndPages()
        {
            var day = new DateTime(2026, 3, 1, 8, 0, 0);
            _access.InsertTaskList("u1", new List<SyncTaskInfo>
            {
                Task("A", "Reading", 100, day, "C1", "C2"),
                Task("B", "O'Neil test", 300, day.AddDays(1), "C2"),
                Task("C", "Listening", 100, day.AddDays(2), "C1"),
                Task("D", "Deleted", 5, day.AddDays(3), "C1"),
                Task("E", "Too late", 100, day.AddMonths(6), "C1"),
            });
            _access.InsertTaskList("u2", new List<SyncTaskInfo> { Task("F", "Other user", 100, day, "C1") });
            // Fixes user u1 and a one-month window, leaving state, class, name text and page to
            // vary.
            Func<string, string, string, int, int, DataTable> list = (state, classId, text, page, size) =>
                _access.GetTaskList("u1", "2026-03-01 00:00", "2026-03-31 23:59", state, classId, page, size, text);

            DataTable any = list("0", "", "", 1, 10);
            // D (state 5) is dropped even with state "0", E falls outside the window and F belongs
            // to u2; the rest come newest created first: C, B, A.
            Assert.Equal(new[] { "C", "B", "A" }, Files.Column(any, "TaskId"));
            Assert.Equal(new[] { "3", "3", "3" }, Files.Column(any, "ItemCount"));
            Assert.Equal(new[] { "B" }, Files.Column(list("300", "", "", 1, 10), "TaskId"));
            Assert.Equal(new[] { "C", "A" }, Files.Column(list("0", "C1", "", 1, 10), "TaskId"));
            // The apostrophe in the search text must not break the query.
            Assert.Equal(new[] { "B" }, Files.Column(list("0", "", "O'Neil", 1, 10), "TaskId"));
            // Page 2 of size 2 skips C and B and keeps A, while ItemCount still counts all 3
            // matches.
            DataTable page = list("0", "", "", 2, 2);
            Assert.Equal(new[] { "A" }, Files.Column(page, "TaskId"));
            Assert.Equal(new[] { "3" }, Files.Column(page, "ItemCount"));
        }

        [Fact]
        public void UpdatesReplaceTaskFieldsChildRowsAndState()
        {
            InsertTwoTasks();
            var changed = Task("T1", "Renamed", 100, new DateTime(2026, 3, 1), "C9");
            changed.PaperList[0].paperName = "New paper";
            changed.monitorTeachers.Add(new SyncMonitorTeacher { userId = "m2", userName = "Second proctor", loginName = "p2" });
            // The update replaces T1's class, paper and proctor lists as wholes: C1 and C2 go, C9
            // comes in, and both proctors of the new list are kept; T2's rows stay untouched.
            _access.UpdateOffTaskInfo("u9", new List<SyncTaskInfo> { changed });
            DataRow t1 = _access.TaskInfoById("T1");
            Assert.Equal("Renamed", t1["TaskName"]);
            Assert.Equal("u9", t1["UserId"]);
            Assert.Equal(new[] { "Class C9" }, Files.Column(_access.GetClassListByTaskId("T1"), "ClassName"));
            Assert.Equal(new[] { "New paper" }, Files.Column(_access.GetTaskPaperByTaskId("T1"), "PaperName"));
            Assert.Equal(new[] { "Proctor T1", "Second proctor" }, Files.Column(_access.GetMonitorTeacherListByTaskId("T1"), "UserName"));
            Assert.Equal(new[] { "Class C1" }, Files.Column(_access.GetClassListByTaskId("T2"), "ClassName"));

            _access.UpdateOffTaskState("T1", 200);
            // SQLite integers come back as long, hence 200L.
            Assert.Equal(200L, _access.TaskInfoById("T1")["TaskState"]);
            // The batch form also rewrites UserId on every listed task.
            _access.batchUpdateOffTaskState("u3", new Dictionary<string, int> { { "T1", 300 }, { "T2", 400 } });
            Assert.Equal(new[] { "300", "400" }, Files.Column(_access.GetAllTaskList(), "TaskState"));
            Assert.Equal(new[] { "u3", "u3" }, Files.Column(_access.GetAllTaskList(), "UserId"));
        }

        [Fact]
        public void DeletesRemoveWhatEachRemoves()
        {
            InsertTwoTasks();
            // Only T2, in state 300, counts as history; T1 in state 100 does not.
            Assert.Equal(new[] { "T2" }, Files.Column(_access.GetHisTaskIdListByState(), "TaskId"));
            foreach (var id in new[] { "T1", "T2" })
            {
                Run("INSERT INTO Examinee (TaskId, StudentId, PaperId, StuState) VALUES (?, 'S1', ?, 1)", id, "P-" + id);
                Run("INSERT INTO ClassScore (TaskId, ClassId, Score) VALUES (?, 'C1', 80)", id);
                Run("INSERT INTO PaperInfo (PaperId, PaperName, ProductId, Reserved5) VALUES (?, 'Paper', 'X', ?)", "P-" + id, id);
            }
            // ClearOldTasks removes T1's rows from all five task-keyed tables, along with its
            // PaperInfo rows marked by Reserved5, and leaves every T2 row.
            _access.ClearOldTasks(new List<string> { "T1" });
            foreach (var table in new[] { "TaskInfo", "Examinee", "ClassInfo", "PaperRecord", "ClassScore" })
            {
                Assert.Equal(0, Count("SELECT count(*) FROM " + table + " WHERE TaskId = 'T1'"));
                Assert.True(Count("SELECT count(*) FROM " + table + " WHERE TaskId = 'T2'") > 0, table);
            }
            Assert.Equal(0, Count("SELECT count(*) FROM PaperInfo WHERE Reserved5 = 'T1'"));
            Assert.Equal(1, Count("SELECT count(*) FROM PaperInfo WHERE Reserved5 = 'T2'"));

            // DeleteTaskById leaves the proctor rows behind, while batchOffDeleteTask below
            // removes them as well.
            _access.DeleteTaskById("T2");
            Assert.Equal(0, Count("SELECT (SELECT count(*) FROM TaskInfo) + (SELECT count(*) FROM ClassInfo) + (SELECT count(*) FROM PaperRecord)"));
            Assert.Equal(1, Count("SELECT count(*) FROM MonitorTeacherInfo WHERE TaskId = 'T2'"));

            // Reinserting T1 and T2 is allowed while a proctor row of T2 is still left over, and
            // the batch delete then clears both tasks' proctors too.
            InsertTwoTasks();
            _access.batchOffDeleteTask(new List<string> { "T1", "T2" });
            Assert.Equal(0, Count("SELECT (SELECT count(*) FROM TaskInfo) + (SELECT count(*) FROM ClassInfo) + (SELECT count(*) FROM PaperRecord) + (SELECT count(*) FROM MonitorTeacherInfo)"));
        }

        [Fact]
        public void ReadsATasksExamineesResultsAndPapers()
        {
            InsertTwoTasks();
            // S3 is in T2 but takes paper P-T1, which PaperInfo files under T1 through Reserved5.
            Run("INSERT INTO Examinee (TaskId, StudentId, PaperId, StuState) VALUES ('T1', 'S1', 'P-T1', 1), ('T1', 'S2', 'P-T1', 0), ('T2', 'S3', 'P-T1', 1)");
            Run("INSERT INTO PaperInfo (PaperId, PaperName, ProductId, Reserved5) VALUES ('P-T1', 'Paper one', 'X1', 'T1'), ('P-T2', 'Paper two', 'X2', 'T2')");
            Run("INSERT INTO ExamineeRecord (TaskId, StudentId, PaperId, Score) VALUES ('T1', 'S1', 'P-T1', 80), ('T1', 'S1', 'P-T1', 90), ('T1', 'S2', 'P-T1', 70), ('T2', 'S3', 'P-T2', 60)");

            // Only examinees with StuState 1 are returned, here S1, each joined with its task's
            // name.
            DataRowCollection examinees = _access.GetExamineesByTaskId("T1");
            Assert.Equal("S1", Assert.Single(examinees.Cast<DataRow>())["StudentId"]);
            Assert.Equal("First", examinees[0]["TaskName"]);
            Assert.Equal(1, _access.GetSuccStudentCount("T1"));
            // Unlike the examinee query above, this lists every examinee of the task whatever its
            // state.
            Assert.Equal(new[] { "S1", "S2" }, Files.Column(_access.GetStuListByTaskId("T1"), "StudentId"));
            // Both records of S1 come back, one row per stored score.
            Assert.Equal(new[] { "80", "90" }, Files.Column(_access.GetStudentResult("T1", "S1"), "Score"));
            Assert.Equal("Paper one", _access.GetPaperNameWithExamineeId("S1", "T1"));
            // Expected empty: S3's paper P-T1 is filed under T1, not T2.
            Assert.Equal("", _access.GetPaperNameWithExamineeId("S3", "T2"));
            Assert.Equal(new[] { "X1" }, Files.Column(_access.GetPapersByTaskId("T1"), "ProductId"));
            DataRow paper = _access.GetPaperList("T1").Rows.Cast<DataRow>().Single();
            // GetPaperList returns exactly three columns, in the order paper ID, name and product
            // ID.
            Assert.Equal(new object[] { "P-T1", "Paper one", "X1" }, paper.ItemArray);
        }

        [Fact]
        public void TaskRecordsAreInsertedReadUpdatedAndEnded()
        {
            // R2 leaves the counts at 0 and PaperStatus false.
            _access.InsertTaskRecord(new TaskInfo { ManagerCenterId = "M1", TaskId = "R1", TaskName = "Record one", ExamMachineCount = 20, ExamineeCount = 40, Type = 1, PaperStatus = true });
            _access.InsertTaskRecord(new TaskInfo { ManagerCenterId = "M1", TaskId = "R2", TaskName = "Record two", Type = 2 });
            DataRow r1 = _access.GetTaskRecordById("R1").Rows.Cast<DataRow>().Single();
            // TaskPath is stored empty, integers come back as long, and PaperStatus true is stored
            // as 1.
            Assert.Equal(new object[] { "M1", "Record one", "", 20L, 40L, 1L, 1L }, new[] { "ManagerCenterId", "TaskName", "TaskPath", "ExamMachineCount", "ExamineeCount", "Type", "PaperStatus" }.Select(c => r1[c]));
            // A null ID returns every record, here both.
            Assert.Equal(2, _access.GetTaskRecordById(null).Rows.Count);

            // Every field of R1 is overwritten, with PaperStatus false becoming 0, while R2 keeps
            // its values.
            _access.UpdateTaskRecord(new TaskInfo { ManagerCenterId = "M2", TaskId = "R1", TaskName = "Renamed", ExamMachineCount = 5, ExamineeCount = 6, Type = 3, PaperStatus = false });
            DataRow updated = _access.GetTaskRecordById("R1").Rows[0];
            Assert.Equal(new object[] { "M2", "Renamed", 5L, 6L, 3L, 0L }, new[] { "ManagerCenterId", "TaskName", "ExamMachineCount", "ExamineeCount", "Type", "PaperStatus" }.Select(c => updated[c]));
            Assert.Equal("Record two", _access.GetTaskRecordById("R2").Rows[0]["TaskName"]);

            Run("INSERT INTO Configuration (Key, Value) VALUES ('R1', 'running'), ('R2', 'running')");
            // Ending R1 blanks its Configuration value and leaves R2's entry alone.
            _access.EndCurrentTask("R1");
            Assert.Equal(1, Count("SELECT count(*) FROM Configuration WHERE Key = 'R1' AND Value = ''"));
            Assert.Equal(1, Count("SELECT count(*) FROM Configuration WHERE Key = 'R2' AND Value = 'running'"));
            // With an empty ID all records come back, and the status column reads "7" for the
            // ended R1 and empty for R2.
            Assert.Equal(new[] { "7", "" }, Files.Column(_access.GetTaskRecordById(""), "status"));
        }

        [Fact]
        public void UploadPathIsStoredAsGiven()
        {
            InsertTwoTasks();
            Assert.Equal("", _access.GetLocalUploadPath("T1"));
            // The path contains an apostrophe to show it is stored and read back unchanged, and
            // only for T1.
            _access.SetLocalUploadPath("T1", "/data/O'Neil/upload");
            Assert.Equal("/data/O'Neil/upload", _access.GetLocalUploadPath("T1"));
            Assert.Equal("", _access.GetLocalUploadPath("T2"));
        }
    }
}
