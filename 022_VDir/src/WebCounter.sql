-- Schema of WebCounter.mdb (022 CCounterDB): one row per counted URL, and one row per IP, day and
-- URL of a counted hit.
CREATE TABLE [counter] ([url] CHAR(200), [count] INT);
CREATE TABLE [ip] ([ip] CHAR(15), [date] DATETIME, [url] CHAR(200));
