-- The file that ExamInfoWellatroAccess opens.
CREATE TABLE TaskInfo (TaskId TEXT, TaskName TEXT, TaskState INTEGER, TotalStu INTEGER, CreateTime TEXT, StartTime TEXT, EndTime TEXT, UserId TEXT, ProductId TEXT, TaskType TEXT, Mac TEXT, Reserved7 TEXT, usageType TEXT, UploadPath TEXT);
CREATE TABLE ClassInfo (TaskId TEXT, ClassName TEXT, SerClassId TEXT);
CREATE TABLE MonitorTeacherInfo (UserId TEXT, UserName TEXT, LoginName TEXT, TaskId TEXT);
CREATE TABLE PaperInfo (PaperId TEXT, PaperName TEXT, ProductId TEXT, Reserved5 TEXT);
CREATE TABLE PaperRecord (TaskId TEXT, PaperId TEXT, PaperName TEXT);
CREATE TABLE Examinee (TaskId TEXT, StudentId TEXT, PaperId TEXT, StuState INTEGER);
CREATE TABLE ExamineeRecord (TaskId TEXT, StudentId TEXT, PaperId TEXT, Score REAL);
CREATE TABLE ClassScore (TaskId TEXT, ClassId TEXT, Score REAL);
CREATE TABLE TaskList (ManagerCenterId TEXT, TaskId TEXT, TaskName TEXT, TaskDate TEXT, TaskPath TEXT, ExamMachineCount INTEGER, ExamineeCount INTEGER, Type INTEGER, PaperStatus INTEGER, status INTEGER);
CREATE TABLE Configuration (Key TEXT, Value TEXT);
