-- Schema of chitchatter.mdb (003 TableSchema_*): buddy and ignore lists, offline messages, public
-- rooms, channel blocks and user colours. Text compares ignore case, as Jet's do.
CREATE TABLE [Buddies] ([userid] CHAR(50) COLLATE NOCASE, [person] CHAR(50) COLLATE NOCASE, [buddy] BOOLEAN);
CREATE TABLE [Offlines] ([msgid] INTEGER PRIMARY KEY AUTOINCREMENT, [userid] CHAR(50) COLLATE NOCASE, [to] CHAR(50) COLLATE NOCASE,
	[date] DATETIME, [message] TEXT, [read] BOOLEAN);
CREATE TABLE [PublicChannels] ([chnid] INTEGER PRIMARY KEY AUTOINCREMENT, [name] NVARCHAR(50) COLLATE NOCASE,
	[description] NVARCHAR(255), [listkey] NVARCHAR(50) COLLATE NOCASE, [enterkey] NVARCHAR(50), [modkey] NVARCHAR(50),
	[pw] NVARCHAR(50), [datetime] DATETIME);
CREATE TABLE [Blocks] ([chnid] INT, [type] TINYINT, [datetime] DATETIME, [reason] NVARCHAR(255), [who] NVARCHAR(50),
	[field] NVARCHAR(50) COLLATE NOCASE);
CREATE TABLE [Colors] ([userid] CHAR(50), [color] CHAR(50));
