/*
 * Tests ResourceDbAccess on a new resource database per test, built from the schema script with
 * the shared password. Query reads results straight from the tables through a separate
 * SqliteHelper. Lines flattens each row to its values joined by spaces, so whole rows can be
 * compared as strings.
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
    public class ResourceDbAccessTests
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the file exists when the access
        /// object is built.
        /// </summary>
        private readonly string _file = Files.Create("ResourceDb.sql", Files.Password);
        private readonly ResourceDbAccess _access;

        public ResourceDbAccessTests()
        {
            _access = new ResourceDbAccess(_file);
        }

        private DataTable Query(string sql)
        {
            var helper = new SqliteHelper(_file, Files.Password);
            DataTable dt = helper.ExecuteDataset(sql).Tables[0];
            helper.Dispose();
            return dt;
        }

        /// <summary>Each row of the query as its values joined by spaces.</summary>
        private string[] Lines(string sql)
        {
            return Query(sql).Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)).ToArray();
        }

        [Fact]
        public void InsertPaperGroupWritesTheGroupPapersAndResources()
        {
            var paper = new PaperList { Code = "P1", Name = "Paper one", Value = "v1", CreateTime = new DateTime(2026, 3, 1), ResourceInfos = new List<ItemResourceInfo>
            {
                new ItemResourceInfo { ResourceId = "05", ResourceContent = new byte[] { 0, 1, 255 }, ResourceName = "q1.mp3", ResourceAnswer = "A", ReourceDuration = 30, ResourcePassword = "r1" },
                new ItemResourceInfo { ResourceId = "06", ResourceContent = new byte[] { 7 }, ResourceName = "q2.mp3", ResourceAnswer = "B", ReourceDuration = 45, ResourcePassword = "r2" },
            } };
            var second = new PaperList { Code = "P2", Name = "Paper two", Value = "v2", CreateTime = new DateTime(2026, 3, 2), ResourceInfos = new List<ItemResourceInfo>() };
            // The second paper has no resources, so it should add a PaperList row and nothing to
            // Resource or ResIndex.
            _access.InsertPaperGroup(new PaperGroupInfo { ID = 12, Code = "G12", Name = "Group", Password = "gp", ResourcePassword = "rp", Status = 1, PaperInfoList = new List<PaperList> { paper, second } });

            DataRow group = Query("SELECT * FROM PaperGroup").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 12L, "G12", "Group", "gp", "rp", 1L }, new[] { "ID", "Code", "Name", "Password", "ResourcePassword", "Status" }.Select(c => group[c]));
            Assert.Equal(new[] { "12 P1 Paper one v1", "12 P2 Paper two v2" }, Lines("SELECT GroupID, Code, Name, Value FROM PaperList"));
            DataTable resources = Query("SELECT ID, Data FROM Resource ORDER BY ID");
            // Resource IDs are the group ID followed by the resource ID: 12 and "05" give "1205".
            Assert.Equal(new object[] { "1205", "1206" }, resources.Rows.Cast<DataRow>().Select(r => r["ID"]));
            // The bytes, including 0 and 255, come back exactly as given.
            Assert.Equal(new byte[] { 0, 1, 255 }, (byte[])resources.Rows[0]["Data"]);
            // ResIndex holds ID, name, answer, duration and resource password, in that column
            // order.
            Assert.Equal(new[] { "1205 q1.mp3 A 30 r1", "1206 q2.mp3 B 45 r2" }, Lines("SELECT * FROM ResIndex ORDER BY ResourceId"));
        }

        [Fact]
        public void SetResourceConfigUpdatesOnlyKeysThatExist()
        {
            Files.Run(_file, Files.Password, "INSERT INTO Configuration (Key, Value) VALUES ('Version', '1'), ('Other', 'o')");
            // The key Missing is not in the table and must not be added; Version changes from 1 to
            // 2 and Other stays as it was.
            _access.SetResourceConfig(new Dictionary<string, string> { { "Version", "2" }, { "Missing", "x" } });
            Assert.Equal(new[] { "Version 2", "Other o" }, Lines("SELECT Key, Value FROM Configuration"));
        }
    }
}
