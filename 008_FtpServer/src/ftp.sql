-- Schema of ftp.mdb (008 FtpAccessManager): the virtual folders of each user (iskey 0) or key
-- (iskey 1), with the rights (EHomeFlag bits) and the bytes stored in them.
CREATE TABLE [VDIRS] ([userid] VARCHAR(50), [iskey] BIT, [alias] VARCHAR(50), [path] VARCHAR(150), [flags] SMALLINT, [size] INT);
