-- The file that TaskDbAccess opens.
CREATE TABLE Examinees (ExamineeId TEXT, ExamineeName TEXT, PaperCode TEXT, Gender INTEGER, ExamState INTEGER, SpeechLevel INTEGER, ClassName TEXT, BatchNum INTEGER, Activated INTEGER, CardId TEXT, Reserve1 TEXT, Reserve3 TEXT);
CREATE TABLE ExamBatch (BatchNum INTEGER, BatchName TEXT, BatchState INTEGER, BatchType INTEGER, PaperGroupID INTEGER, BeginTime TEXT, EndTime TEXT, CreateTime TEXT);
CREATE TABLE ExamReport (BatchNum INTEGER, ExamineeCount INTEGER, SuccCount INTEGER, CreateTime TEXT);
CREATE TABLE Configuration (Key TEXT, Value TEXT);
INSERT INTO Configuration (Key, Value) VALUES ('TaskName', '');
