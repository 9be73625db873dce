/*
 * Models a paper group as a three-level tree: the group lists its papers in PaperInfoList, and
 * each paper lists its resources, whose raw bytes sit in ResourceContent.
 * ResourceDbAccess.InsertPaperGroup writes the whole tree at once, adding rows for the group, each
 * paper and each resource.
 */
using System;
using System.Collections.Generic;

namespace WELLATRO.ClientModel
{
    /// <summary>
    /// A paper group with its papers and each paper's resources.
    /// </summary>
    public class PaperGroupInfo
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string ResourcePassword { get; set; }
        public int Status { get; set; }
        public List<PaperList> PaperInfoList { get; set; }
    }

    public class PaperList
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public DateTime CreateTime { get; set; }
        public List<ItemResourceInfo> ResourceInfos { get; set; }
    }

    public class ItemResourceInfo
    {
        /// <summary>
        /// Stored joined after the group's ID, as the resource tests show: group 12 with resource
        /// "05" becomes "1205".
        /// </summary>
        public string ResourceId { get; set; }
        public byte[] ResourceContent { get; set; }
        public string ResourceName { get; set; }
        public string ResourceAnswer { get; set; }
        public int ReourceDuration { get; set; }
        public string ResourcePassword { get; set; }
    }
}
