-- The file that ResourceDbAccess opens.
CREATE TABLE PaperGroup (ID INTEGER, Code TEXT, Name TEXT, Password TEXT, ValidTime TEXT, DeadTime TEXT, ActiveValidTime TEXT, ActiveDeadTime TEXT, ResourcePassword TEXT, Status INTEGER);
CREATE TABLE PaperList (GroupID INTEGER, Code TEXT, Name TEXT, Value TEXT, CreateTime TEXT);
CREATE TABLE Resource (ID TEXT, Data BLOB);
CREATE TABLE ResIndex (ResourceId TEXT, ResourceName TEXT, Answer TEXT, Duration INTEGER, Password TEXT);
CREATE TABLE Configuration (Key TEXT, Value TEXT);
