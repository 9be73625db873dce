/*
 * Carries one task as the server sends it: the task's own fields plus three child lists of
 * classes, papers and proctors. ExamInfoWellatroAccess.InsertTaskList stores each list in its own
 * table under TaskID. UpdateOffTaskInfo replaces the lists as wholes, so a class left out of an
 * update is gone afterwards.
 */
using System;
using System.Collections.Generic;

namespace WELLATRO.ClientModel
{
    /// <summary>
    /// A task as the server hands it to the client, with its classes, papers and proctors.
    /// </summary>
    public class SyncTaskInfo
    {
        public string TaskID { get; set; }
        public string TaskName { get; set; }
        public int TaskState { get; set; }
        public int TotalStuCount { get; set; }
        /// <summary>
        /// Kept as text cut to the minute; the tests expect it back in the form yyyy-MM-dd HH:mm.
        /// </summary>
        public DateTime CreateTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string PaperTemplateCode { get; set; }
        public string SourcePlanType { get; set; }
        public string ClientMac { get; set; }
        public string taskTypeDesc { get; set; }
        public string usageType { get; set; }
        public List<SyncClassInfo> ClassList { get; set; }
        public List<SyncPaperInfo> PaperList { get; set; }
        public List<SyncMonitorTeacher> monitorTeachers { get; set; }
    }

    public class SyncClassInfo
    {
        public string className { get; set; }
        public string classId { get; set; }
    }

    public class SyncPaperInfo
    {
        public string paperId { get; set; }
        public string paperName { get; set; }
    }

    public class SyncMonitorTeacher
    {
        public string userId { get; set; }
        public string userName { get; set; }
        public string loginName { get; set; }
    }
}
