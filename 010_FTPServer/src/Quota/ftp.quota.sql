-- Schema of ftp.quota.mdb (010 CQuotaManager): one row per key (isuser 0) or user (isuser 1) with
-- its upload quota in megabytes and a description.
CREATE TABLE [QUOTAS] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [key] VARCHAR(50), [isuser] BIT, [quota] INT, [descr] VARCHAR(100));
