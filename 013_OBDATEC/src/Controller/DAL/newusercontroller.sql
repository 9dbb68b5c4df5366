-- Schema of newusercontroller.mdb (013 AccountsTableAdapter, KeysTableAdapter): per account waiting
-- for activation its registration id and the class and credits it gets, and the keys it gets.
CREATE TABLE [Accounts] ([userid] VARCHAR(50), [id] GUID, [class] VARCHAR(50), [free] INT, [paied] INT);
CREATE TABLE [Keys] ([userid] VARCHAR(50), [key] VARCHAR(50));
