-- Schema of forums.mdb (006 Forum.DB): categories, forums, permission profiles (each key column holds
-- the account key a user needs, '' for every signed-in user), threads, messages (inreplyto -1: the
-- thread's starter) and attachments. Numbers are INT (read as 32-bit); ids are numbered by SQLite and,
-- as Access counters, never handed out twice (AUTOINCREMENT). Messages are read into a DataTable, where
-- a rowid id would be 64-bit, so their id is an INT column computed from the auto-numbered [rid].
CREATE TABLE [Categories] ([categoryid] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] VARCHAR(100), [Description] VARCHAR(254));
CREATE TABLE [Forums] ([forumid] INTEGER PRIMARY KEY AUTOINCREMENT, [categoryid] INT, [permissionid] INT, [name] VARCHAR(100),
  [description] VARCHAR(254), [createddate] DATETIME, [lastactivity] DATETIME, [threadcount] INT, [postcount] INT,
  [lastactivethread] INT, [flags] INT);
CREATE TABLE [ForumPermission] ([permissionid] INTEGER PRIMARY KEY AUTOINCREMENT, [name] VARCHAR(50), [description] VARCHAR(50),
  [moderator] VARCHAR(50), [EditForumConfig] VARCHAR(50), [EditForumModerators] VARCHAR(50), [EditRestrictedAccess] VARCHAR(50),
  [EditForumPermission] VARCHAR(50), [CreateNewThread] VARCHAR(50), [ReplyThreadSame] VARCHAR(50), [ReplyThreadOthers] VARCHAR(50),
  [HaveForumAccess] VARCHAR(50), [ViewForum] VARCHAR(50), [EditOwnMessages] VARCHAR(50), [EditOthersMessages] VARCHAR(50),
  [DeleteOwnMessages] VARCHAR(50), [DeleteOthersMessages] VARCHAR(50), [FreezeThread] VARCHAR(50), [DeleteThread] VARCHAR(50),
  [StickyThread] VARCHAR(50), [CanAttachFile] VARCHAR(50));
CREATE TABLE [Threads] ([threadid] INTEGER PRIMARY KEY AUTOINCREMENT, [forumid] INT, [createddate] DATETIME, [lastactivity] DATETIME,
  [totalpost] INT, [subject] VARCHAR(100), [view] INT DEFAULT 0);
CREATE TABLE [Messages] ([messageid] INT AS ([rid]), [threadid] INT, [inreplyto] INT, [subject] VARCHAR(100),
  [body] TEXT, [dateposted] DATETIME, [from] VARCHAR(50), [flags] INT, [rid] INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE [Attachments] ([attachmentid] INTEGER PRIMARY KEY AUTOINCREMENT, [filename] VARCHAR(254), [file] BLOB,
  [filesize] INT, [downloadcount] INT, [messageid] INT);
