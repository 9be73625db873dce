using System;
using WELLATRO.ClientModel;
using System.Collections.Generic;
namespace WELLATRO.DataAccess
{
    /// <summary>
    /// Data access for the resource database, which holds paper groups, papers, their resource
    /// blobs and resource index rows.
    /// </summary>
    public class ResourceDbAccess
    {
        private const string _Password = "DB_PASSWORD_PLACEHOLDER";
        public string _resourceDb { get; set; }
        public ResourceDbAccess(string resourceDbFile)
        {
            _resourceDb = resourceDbFile;
        }
        /// <summary>
        /// 配置更新
        /// </summary>
        /// <param name="cfgs"></param>
        public void SetResourceConfig(Dictionary<string, string> cfgs)
        {
            // The empty check comes before the connection is opened, so nothing is left open.
            if (cfgs.Count == 0)
                return;
            SqliteHelper conn = new SqliteHelper(_resourceDb, _Password);
            // Keys that are not already present in Configuration match no row, so they are not
            // added.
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
        /// <summary>
        /// 插入试卷组
        /// </summary>
        /// <param name="papergroup"></param>
        public void InsertPaperGroup(PaperGroupInfo papergroup)
        {
            // The four time columns are always stamped with the current time; any times carried on
            // the group are not stored.
            SqliteHelper conn = new SqliteHelper(_resourceDb, _Password);
            string sql1 = @"insert into PaperGroup (ID, Code, Name, Password,ValidTime,DeadTime,ActiveValidTime,ActiveDeadTime,  ResourcePassword, Status) 
                            Values(?,?,?,?,?,?,?,?,?,?)";
            TransactionSQL transGroup = new TransactionSQL(sql1, TransactionAction.ExecuteNonQuery);
            transGroup.AppendParams(papergroup.ID, papergroup.Code
                                , papergroup.Name, papergroup.Password
                                , DateTime.Now, DateTime.Now,
                                 DateTime.Now, DateTime.Now,
                                papergroup.ResourcePassword, papergroup.Status);
            // Resource and ResIndex rows are keyed by the group ID with the item's ResourceId
            // appended as text, so group 12 and resource "05" give "1205". The same item ID under
            // two different groups does not collide.
            int id = papergroup.ID;
            //插入试卷资源
            string sql = "INSERT INTO Resource(ID, Data) VALUES(?, ?)";
            //试卷信息
            string sql2 = @"Insert into PaperList (GroupID, Code, Name, Value, CreateTime) 
                            Values (?,?,?,?,?)";
            //试题资源索引
            string sql3 = @"Insert into ResIndex (ResourceId, ResourceName, Answer, Duration, Password) 
                            Values (?,?,?,?,?)";

            // One statement per table, each collecting a parameter row per item, so the group, its
            // papers and resources go in through a single ExecuteTransaction call.
            TransactionSQL transResource = new TransactionSQL(sql, TransactionAction.ExecuteNonQuery);
            TransactionSQL transPaper = new TransactionSQL(sql2, TransactionAction.ExecuteNonQuery);
            TransactionSQL transResIndex = new TransactionSQL(sql3, TransactionAction.ExecuteNonQuery);
            foreach (PaperList paper in papergroup.PaperInfoList)
            {
                //update paper
                transPaper.AppendParams(id, paper.Code, paper.Name, paper.Value, paper.CreateTime);
                foreach (ItemResourceInfo item in paper.ResourceInfos)
                {
                    //update res
                    transResource.AppendParams(id.ToString() + item.ResourceId, item.ResourceContent);
                    transResIndex.AppendParams(id.ToString() + item.ResourceId, item.ResourceName, item.ResourceAnswer, item.ReourceDuration, item.ResourcePassword);
                }
            }
            // The group row is inserted in the same transaction, so if it fails no row stays.
            try
            {
                conn.ExecuteTransaction(transGroup, transPaper, transResource, transResIndex);
            }
            finally
            {
                conn.Dispose();
            }
        }

    }
}
