/*
 * Tests TaskDbAccess against a database file made by Files.Create with Files.Password; xUnit
 * builds a new class instance for each test, so each test gets its own _access and file. The two
 * builders make examinee and student records, and the Files helper runs raw SQL and reads a column
 * as strings so results can be compared as arrays. The tests cover state filters, paging, upload
 * flags, batch inserts, configuration and report reads.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using WELLATRO.ClientModel;
using WELLATRO.DataAccess;
using Xunit;

namespace WELLATRO.Tests
{
    public class TaskDbAccessTests
    {
        private readonly string _file = Files.Create("TaskDb.sql", Files.Password);
        private readonly TaskDbAccess _access;

        public TaskDbAccessTests()
        {
            _access = new TaskDbAccess(_file);
        }

        /// <summary>
        /// The name is always "Name " plus the id and gender is fixed at 1, so only the id, paper
        /// code and ExamState vary; the read methods filter on ExamState.
        /// </summary>
        private static ExamineesInfo Examinee(string id, string paperCode, int state)
        {
            return new ExamineesInfo { Examinee = new Examinee { ExamineeId = id, ExamineeName = "Name " + id, PaperCode = paperCode, Gender = 1, ExamState = state } };
        }

        /// <summary>
        /// loginName is what ends up in the examinee's CardId column, as the batch test checks.
        /// </summary>
        private static StudentListDTO Student(string code, string className, GenderType sex)
        {
            return new StudentListDTO { StudentCode = code, StudentName = "Name " + code, Sex = sex, ClassName = className, loginName = "login-" + code };
        }

        [Fact]
        public void TheExamineeReadsAgreeOnWhoIsInStateOne()
        {
            // OLD is inserted and then removed by ClearExaminees, so the last assert can show a
            // paper-code lookup for a missing id gives "".
            _access.InsertExamineesInfo(new List<ExamineesInfo> { Examinee("OLD", "P0", 1) });
            _access.ClearExaminees();
            _access.InsertExamineesInfo(new List<ExamineesInfo> { Examinee("S1", "P1", 1), Examinee("S2", "P2", 0), Examinee("S3", "P3", 1) });
            // Only S1 and S3 have ExamState 1, so GetExaminees returns those two and
            // getExamSuccCount gives 2, while GetAllExaminees and GetExamRecord include S2.
            Assert.Equal(new[] { "S1", "S3" }, Files.Column(_access.GetExaminees(), "ExamineeId"));
            Assert.Equal(2, _access.getExamSuccCount());
            Assert.Equal(new[] { "S1", "S2", "S3" }, Files.Column(_access.GetAllExaminees(), "ExamineeId"));
            Assert.Equal(new[] { "1", "0", "1" }, Files.Column(_access.GetExamRecord(), "ExamState"));
            Assert.Equal(new[] { "Name S2" }, Files.Column(_access.GetStuExamineesRecord("S2"), "ExamineeName"));
            Assert.Equal("P2", _access.GetPaperCodeByExamineeId("S2"));
            Assert.Equal("", _access.GetPaperCodeByExamineeId("OLD"));
        }

        [Fact]
        public void GetPageAllExamineesPagesAndFilters()
        {
            _access.InsertMoKaoTask(new List<StudentListDTO> { Student("S1", "A", GenderType.Male), Student("S2", "B", GenderType.Male), Student("S3", "A", GenderType.Male), Student("S4", "A", GenderType.Male) });
            // Raw SQL puts S1 and S3 in state 1 so the state filter has something to match.
            Files.Run(_file, Files.Password, "UPDATE Examinees SET ExamState = 1 WHERE ExamineeId IN ('S1', 'S3')");
            // The rows come back in descending id order (S4, S3, S2, S1), so page 2 of size 2 is
            // S2, S1; ItemCount repeats the total before paging, 4, on each row.
            DataTable page = _access.GetPageAllExaminees("", "", 2, 2);
            Assert.Equal(new[] { "S2", "S1" }, Files.Column(page, "ExamineeId"));
            Assert.Equal(new[] { "4", "4" }, Files.Column(page, "ItemCount"));
            Assert.Equal(new[] { "S3", "S1" }, Files.Column(_access.GetPageAllExaminees("1", "", 1, 10), "ExamineeId"));
            // Class A holds S1, S3 and S4, so page 1 of size 2 is S4, S3 and ItemCount is 3.
            page = _access.GetPageAllExaminees("", "A", 1, 2);
            Assert.Equal(new[] { "S4", "S3" }, Files.Column(page, "ExamineeId"));
            Assert.Equal(new[] { "3", "3" }, Files.Column(page, "ItemCount"));
            // Both filters leave S3 and S1; page 2 of size 1 is S1.
            Assert.Equal(new[] { "S1" }, Files.Column(_access.GetPageAllExaminees("1", "A", 2, 1), "ExamineeId"));
        }

        [Fact]
        public void UploadStateIsSetReadAndCleared()
        {
            _access.InsertExamineesInfo(new List<ExamineesInfo> { Examinee("S1", "P1", 1), Examinee("S2", "P2", 1) });
            // Only S2 is flagged, so only S2 comes back as uploaded, and ClearUploadState then
            // leaves no flagged rows.
            _access.UpdateTaskUploadState("S2");
            Assert.Equal(new[] { "S2" }, Files.Column(_access.GetExistUploadSucc(), "ExamineeId"));
            _access.ClearUploadState();
            Assert.Empty(_access.GetExistUploadSucc().Rows);
        }

        [Fact]
        public void InsertMoKaoTaskWritesTheBatchAndItsStudents()
        {
            _access.InsertMoKaoTask(new List<StudentListDTO> { Student("S1", "A", GenderType.Male), Student("S2", "B", GenderType.Female) });
            DataTable examinees = _access.GetAllExaminees();
            Assert.Equal(new[] { "1", "1" }, Files.Column(examinees, "BatchNum"));
            // Male is stored as 1 and Female as 2.
            Assert.Equal(new[] { "1", "2" }, Files.Column(examinees, "Gender"));
            Assert.Equal(new[] { "login-S1", "login-S2" }, Files.Column(examinees, "CardId"));
            Assert.Equal(new[] { "A", "B" }, Files.Column(examinees, "ClassName"));
            // The batch is written as number 1 with no paper group.
            Assert.Equal(1, Files.Count(_file, Files.Password, "SELECT count(*) FROM ExamBatch WHERE BatchNum = 1 AND PaperGroupID IS NULL"));

            // On a second file, an empty student list still writes one ExamBatch row but no
            // examinees.
            var empty = new TaskDbAccess(Files.Create("TaskDb.sql", Files.Password));
            empty.InsertMoKaoTask(new List<StudentListDTO>());
            Assert.Equal(1, Files.Count(empty._TaskDb, Files.Password, "SELECT count(*) FROM ExamBatch"));
            Assert.Empty(empty.GetAllExaminees().Rows);
        }

        [Fact]
        public void SettingsExamNumbersAndReport()
        {
            Assert.Equal("", _access.GetTaskName());
            // The unknown key "Missing" is not added, as the count of zero below shows.
            _access.SetTaskConfig(new Dictionary<string, string> { { "TaskName", "English" }, { "Missing", "x" } });
            Assert.Equal("English", _access.GetTaskName());
            Assert.Equal(0, Files.Count(_file, Files.Password, "SELECT count(*) FROM Configuration WHERE Key = 'Missing'"));
            // With the table emptied, GetTaskName falls back to "".
            Files.Run(_file, Files.Password, "DELETE FROM Configuration");
            Assert.Equal("", _access.GetTaskName());

            _access.InsertMoKaoTask(new List<StudentListDTO> { Student("S1", "A", GenderType.Male), Student("S2", "A", GenderType.Male) });
            // ClearExamNo blanks CardId on every examinee.
            _access.ClearExamNo();
            Assert.Equal(new[] { "", "" }, Files.Column(_access.GetAllExaminees(), "CardId"));

            Files.Run(_file, Files.Password, "INSERT INTO ExamReport (BatchNum, ExamineeCount, SuccCount) VALUES (1, 2, 1)");
            Assert.Equal(new[] { "2" }, Files.Column(_access.GetExamReport(), "ExamineeCount"));
        }

        [Fact]
        public void AnEmptyConfigurationOpensNoFile()
        {
            // With an empty dictionary, neither access class creates the file at the unused path.
            string missing = Files.NewPath();
            new TaskDbAccess(missing).SetTaskConfig(new Dictionary<string, string>());
            new ResourceDbAccess(missing).SetResourceConfig(new Dictionary<string, string>());
            Assert.False(File.Exists(missing));
        }
    }
}
