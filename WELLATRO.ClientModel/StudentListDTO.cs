namespace WELLATRO.ClientModel
{
    /// <summary>
    /// A student of a practice (mock) exam.
    /// </summary>
    public class StudentListDTO
    {
        public string StudentCode { get; set; }
        public string StudentName { get; set; }
        public GenderType Sex { get; set; }
        public string ClassName { get; set; }
        public string loginName { get; set; }
    }

    public enum GenderType
    {
        Male,
        Female
    }
}
