namespace WELLATRO.ClientModel
{
    /// <summary>
    /// The record of one exam task kept in the TaskList table.
    /// </summary>
    public class TaskInfo
    {
        public string ManagerCenterId { get; set; }
        public string TaskId { get; set; }
        public string TaskName { get; set; }
        public int ExamMachineCount { get; set; }
        public int ExamineeCount { get; set; }
        public int Type { get; set; }
        public bool PaperStatus { get; set; }
    }
}
