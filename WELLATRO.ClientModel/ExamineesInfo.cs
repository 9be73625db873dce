namespace WELLATRO.ClientModel
{
    /// <summary>
    /// One entry of an exam room's examinee list.
    /// </summary>
    public class ExamineesInfo
    {
        public Examinee Examinee { get; set; }
    }

    public class Examinee
    {
        public string ExamineeId { get; set; }
        public string ExamineeName { get; set; }
        public string PaperCode { get; set; }
        public int Gender { get; set; }
        public int ExamState { get; set; }
    }
}
