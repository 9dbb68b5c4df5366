// Build tool of the OleDb stand-in: "makedb SCHEMA.sql OUT.mdb" writes OUT.mdb anew as an SQLite
// file holding the tables the schema's statements create.
using System;
using System.IO;
using Mono.Data.Sqlite;

static class MakeDb
{
	static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: makedb SCHEMA.sql OUT.mdb");
			return 1;
		}
		string path = args[1].Replace('\\', '/');
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		File.Delete(path);
		using (var connection = new SqliteConnection("Data Source=" + path))
		{
			connection.Open();
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = File.ReadAllText(args[0]);
				command.ExecuteNonQuery();
			}
		}
		return 0;
	}
}
