-- Schema of secureweb.mdb (016 CSecureWebDB): the protection rules of static paths and of web
-- plug-ins by main URL. type: 0 signed-in users, 1 the user named in key, 2 holders of the key
-- named in key, 3 disabled; read back as short.
CREATE TABLE [Static] ([url] CHAR(255), [type] SMALLINT, [key] CHAR(50));
CREATE TABLE [Plugin] ([url] CHAR(255), [type] SMALLINT, [key] CHAR(50));
