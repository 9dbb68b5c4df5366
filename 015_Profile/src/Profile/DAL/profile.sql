-- Schema of profile.mdb (Profile.DAL): categories, one table per question type (QAType), the items
-- of list questions, the links of questions to categories, the users' answers and the searchable
-- questions. Ids, as Access counters, are never handed out twice (AUTOINCREMENT). Where the readers
-- unbox an id as a 32-bit int, [id] is an INT column computed from the row's auto-numbered [rid]
-- (an SQLite INTEGER key reads back as 64-bit).
CREATE TABLE [Categories] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [name] CHAR(50) NOT NULL, [description] CHAR(255),
  [access] CHAR(50), [noaccess] CHAR(50), [coop] CHAR(50), [priority] SMALLINT);
CREATE TABLE [Categories_Questions] ([rid] INTEGER PRIMARY KEY AUTOINCREMENT, [id] INT AS ([rid]), [catid] INT, [qid] INT,
  [type] INT, [priority] SMALLINT);
CREATE TABLE [Question_DateTime] ([rid] INTEGER PRIMARY KEY AUTOINCREMENT, [id] INT AS ([rid]), [question] TEXT NOT NULL,
  [obligatory] BIT, [title] CHAR(50), [MIN] DATETIME NOT NULL, [MAX] DATETIME NOT NULL);
CREATE TABLE [Question_List] ([rid] INTEGER PRIMARY KEY AUTOINCREMENT, [id] INT AS ([rid]), [question] TEXT NOT NULL,
  [obligatory] BIT, [title] CHAR(50), [minselect] INT, [maxselect] INT, [list] TEXT);
CREATE TABLE [Question_Number] ([rid] INTEGER PRIMARY KEY AUTOINCREMENT, [id] INT AS ([rid]), [question] TEXT NOT NULL,
  [obligatory] BIT, [title] CHAR(50), [min] INT, [max] INT);
CREATE TABLE [Question_Object] ([rid] INTEGER PRIMARY KEY AUTOINCREMENT, [id] INT AS ([rid]), [question] TEXT NOT NULL,
  [obligatory] BIT, [title] CHAR(50));
CREATE TABLE [Question_Text] ([rid] INTEGER PRIMARY KEY AUTOINCREMENT, [id] INT AS ([rid]), [question] TEXT NOT NULL,
  [obligatory] BIT, [title] CHAR(50), [minlen] INT, [maxlen] INT, [flag] INT);
CREATE TABLE [Question_YesNo] ([rid] INTEGER PRIMARY KEY AUTOINCREMENT, [id] INT AS ([rid]), [question] TEXT NOT NULL,
  [obligatory] BIT, [title] CHAR(50));
CREATE TABLE [Question_List_Item] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [listid] INT, [item] CHAR(255), [priority] INT);
CREATE TABLE [Answers] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [userid] CHAR(50), [answer] TEXT, [qid] INT, [type] TINYINT,
  [time] DATETIME, [file] BLOB);
CREATE TABLE [searching] ([rid] INTEGER PRIMARY KEY AUTOINCREMENT, [id] INT AS ([rid]), [qid] INT, [type] TINYINT, [text] CHAR(50));
