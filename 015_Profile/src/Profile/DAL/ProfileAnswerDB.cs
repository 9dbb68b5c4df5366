/*
 * Stores and fetches rows of the Answers table, where each answer is found by a user id, a
 * question id and a QAType, and may carry an optional file Guid kept as 16 bytes. Every method
 * builds its command with the inherited Get* helpers and then binds values with SetParameter in
 * the same order as the column names it passed, because OLE DB binds '?' placeholders by position.
 * Readers run in try/catch/finally blocks that drop any exception and close the reader. A missing
 * or failed lookup therefore comes back as -1, null, Guid.Empty, or an empty or partly filled
 * array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;

namespace Profile.DAL
{
	class ProfileAnswerDB : WB.Library.Data.OleDbDomainBase, IProfileAnswerDB
	{
		public ProfileAnswerDB(ProfileConnectionManager cnn)
			: base(cnn.Manager)
		{
		}

		public bool Create(Profile.DAL.Data.QuestionAnswer ans)
		{
			OleDbCommand cmd;
			// The [file] column is left out when Filename is Guid.Empty, so an empty Guid is never
			// written. The second Guid.Empty test below must stay the same as this one, or the
			// parameter count will not match the column list.
			if (ans.Filename != Guid.Empty)
				cmd = base.GetInsert("[Answers]", "[answer]", "[time]", "[qid]", "[type]", "[userid]", "[file]");
			else
				cmd = base.GetInsert("[Answers]", "[answer]", "[time]", "[qid]", "[type]", "[userid]");
			SetParameter(ref cmd, OleDbType.WChar, ans.Answer);
			SetParameter(ref cmd, OleDbType.Date, ans.DateTime);
			SetParameter(ref cmd, OleDbType.Integer, ans.QuestionID);
			SetParameter(ref cmd, OleDbType.TinyInt, (byte)ans.Type);
			// UserID is bound as a fixed 50-character Char, the same type and size that every
			// lookup in this class uses for the user.
			SetParameter(ref cmd, OleDbType.Char, 50, ans.UserID);
			if (ans.Filename != Guid.Empty)
				SetParameter(ref cmd, OleDbType.LongVarBinary, 16, ans.Filename.ToByteArray());
			return ExeCommand(cmd);
		}

		public bool Exist(int index)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetSelect("[Answers]", where, "[id]");
			SetParameter(ref cmd, OleDbType.Integer, index);
			return base.Exist(cmd);
		}

		/// <summary>
		/// Goes through IndexOf, so a query that throws also counts as not existing.
		/// </summary>
		public bool Exist(string user, int qid, QAType type)
		{
			return (IndexOf(user, qid, type) != -1);
		}

		public int IndexOf(string user, int qid, QAType type)
		{
			// The parameters below follow this column order, user then type then qid, not the
			// order of the method's arguments.
			string where = GetWhere("AND", "[userid]", "[type]", "[qid]");
			OleDbCommand cmd = base.GetSelect("[Answers]", where, "[id]");
			SetParameter(ref cmd, OleDbType.Char, 50, user);
			SetParameter(ref cmd, OleDbType.TinyInt, (byte)type);
			SetParameter(ref cmd, OleDbType.Integer, qid);
			// The -1 stays when no row matches or the query throws; when several rows match, only
			// the first row's id is returned.
			int index = -1;
			OleDbDataReader r = null;
			try
			{
				r = cmd.ExecuteReader();
				if (r.Read())
				{
					index = r.GetInt32(0);
				}
			}
			catch { }
			finally
			{
				if (r != null && !r.IsClosed)
					r.Close();
			}
			return index;
		}

		public bool Remove(int index)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetDelete("[Answers]", where);
			SetParameter(ref cmd, OleDbType.Integer, index);
			return ExeCommand(cmd);
		}

		public bool Update(Profile.DAL.Data.QuestionAnswer ans)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd;
			if (ans.Filename != Guid.Empty)
				cmd = GetUpdate("[Answers]", where, "[answer]", "[time]", "[qid]", "[type]", "[userid]", "[file]");
			else
				cmd = GetUpdate("[Answers]", where, "[answer]", "[time]", "[qid]", "[type]", "[userid]");
			// Bound in the same order as the SET columns, with the [id] for the WHERE placeholder
			// last. When Filename is Guid.Empty, [file] is not in the SET list, so the stored file
			// value stays as it was.
			SetParameter(ref cmd, OleDbType.WChar, ans.Answer);
			SetParameter(ref cmd, OleDbType.Date, ans.DateTime);
			SetParameter(ref cmd, OleDbType.Integer, ans.QuestionID);
			SetParameter(ref cmd, OleDbType.TinyInt, (byte)ans.Type);
			SetParameter(ref cmd, OleDbType.Char, 50, ans.UserID);
			if (ans.Filename != Guid.Empty)
				SetParameter(ref cmd, OleDbType.LongVarBinary, 16, ans.Filename.ToByteArray());
			SetParameter(ref cmd, OleDbType.Integer, ans.ID);
			return ExeCommand(cmd);
		}

		/// <summary>
		/// UserID, Type and QuestionID are copied from the arguments rather than read from the row,
		/// since the WHERE clause matched on them.
		/// </summary>
		public Profile.DAL.Data.QuestionAnswer Read(string user, int qid, QAType type)
		{
			string where = GetWhere("AND", "[userid]", "[type]", "[qid]");
			OleDbCommand cmd = base.GetSelect("[Answers]", where, "[answer]", "[time]", "[id]", "[file]");
			SetParameter(ref cmd, OleDbType.Char, 50, user);
			SetParameter(ref cmd, OleDbType.TinyInt, (byte)type);
			SetParameter(ref cmd, OleDbType.Integer, qid);

			Profile.DAL.Data.QuestionAnswer ans = null;
			OleDbDataReader r = null;
			try
			{
				r = cmd.ExecuteReader();
				if (r.Read())
				{
					ans = new Data.QuestionAnswer();
					ans.Answer = r.GetString(0);
					ans.DateTime = r.GetDateTime(1);
					ans.ID = r.GetInt32(2);
					ans.UserID = user;
					ans.Type = type;
					ans.QuestionID = qid;
					// A NULL [file] leaves Filename as the new QuestionAnswer set it.
					if (!r.IsDBNull(3))
					{
						ans.Filename = new Guid((byte[])r.GetValue(3));
					}
				}
			}
			catch { }
			finally
			{
				if (r != null && !r.IsClosed) r.Close();
			}
			return ans;
		}


		/// <summary>
		/// Mirrors the user/question/type Read but keys on [id], so here the user, type and
		/// question come from the row and only ID comes from the argument.
		/// </summary>
		public Profile.DAL.Data.QuestionAnswer Read(int index)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetSelect("[Answers]", where, "[answer]", "[time]", "[qid]", "[type]", "[userid]", "[file]");
			SetParameter(ref cmd, OleDbType.Integer, index);
			Profile.DAL.Data.QuestionAnswer ans = null;
			OleDbDataReader r = null;
			try
			{
				r = cmd.ExecuteReader();
				if (r.Read())
				{
					ans = new Data.QuestionAnswer();
					ans.Answer = r.GetString(0);
					ans.DateTime = r.GetDateTime(1);
					ans.QuestionID = r.GetInt32(2);
					ans.Type = (QAType)r.GetByte(3);
					ans.UserID = r.GetString(4);
					ans.ID = index;
					if (!r.IsDBNull(5))
					{
						ans.Filename = new Guid((byte[])r.GetValue(5));
					}
				}
			}
			catch { }
			finally
			{
				if (r != null && !r.IsClosed) r.Close();
			}
			return ans;
		}
		/// <summary>
		/// Returns Guid.Empty when no row has this id, when [file] is NULL, or when the query
		/// throws.
		/// </summary>
		public Guid GetFilename(int index)
		{
			Guid fileGuid = Guid.Empty;
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetSelect("[Answers]", where, "[file]");
			SetParameter(ref cmd, OleDbType.Integer, index);
			OleDbDataReader r = null;
			try
			{
				r = cmd.ExecuteReader();
				if (r.Read() && !r.IsDBNull(0))
				{
					fileGuid = new Guid((byte[])r.GetValue(0));
				}
			}
			catch { }
			finally
			{
				if (r != null && !r.IsClosed) r.Close();
			}
			return fileGuid;
		}

		/// <summary>
		/// Builds one '([qid]=? and [type]=?)' group per requested question, joined by ' or ',
		/// after a leading '[userid]=?'. For a count of 2 the result is '[userid]=? AND (([qid]=?
		/// and [type]=?) or ([qid]=? and [type]=?))'. A count of 0 gives null.
		/// </summary>
		private string getWhere(string user, int count)
		{
			if (count == 0)
				return null;
			StringBuilder qw = new StringBuilder();
			string format = string.Format("({0}=? and {1}=?)", "[qid]", "[type]");
			for (int i = 0; i < count; i++)
			{
				qw.Append(format);
				if (i < count - 1)
					qw.Append(" or ");
			}
			return "[userid]=? AND (" + qw.ToString() + ")";
		}
		/// <summary>
		/// Builds the parameters in the order the getWhere placeholders need: the user first, then
		/// a qid and type pair for each index. If types is shorter than qids, the loop throws
		/// IndexOutOfRangeException.
		/// </summary>
		private OleDbParameter[] getParams(string user, int[] qids, QAType[] types)
		{
			List<OleDbParameter> ret = new List<OleDbParameter>();
			OleDbParameter p = new OleDbParameter("[userid]", OleDbType.Char, 50);
			p.Value = user;
			ret.Add(p);
			for (int i = 0; i < qids.Length; i++)
			{
				p = new OleDbParameter("[userid]", OleDbType.Integer);
				p.Value = qids[i];
				ret.Add(p);
				p = new OleDbParameter("[type]", OleDbType.TinyInt);
				p.Value = types[i];
				ret.Add(p);
			}
			return ret.ToArray();
		}



		/// <summary>
		/// Returns null for an empty qids array, but an empty array when no row matches. The [file]
		/// column is not selected, so Filename is never set on these records.
		/// </summary>
		public Data.QuestionAnswer[] GetAnswers(string user, int[] qids, QAType[] types)
		{
			string where = getWhere(user, qids.Length);
			if (where == null)
				return null;
			OleDbCommand cmd = base.GetSelect("[Answers]", where, "[answer]", "[time]", "[qid]", "[type]", "[userid]", "[id]");
			cmd.Parameters.AddRange(getParams(user, qids, types));
			OleDbDataReader r = null;
			List<Data.QuestionAnswer> ans = new List<Profile.DAL.Data.QuestionAnswer>();
			Profile.DAL.Data.QuestionAnswer record = null;
			try
			{
				r = cmd.ExecuteReader();
				// An exception while reading ends the loop, and the records read up to then are
				// still returned.
				while (r.Read())
				{
					record = new Data.QuestionAnswer();
					record.Answer = r.GetString(0);
					record.DateTime = r.GetDateTime(1);
					record.QuestionID = r.GetInt32(2);
					record.Type = (QAType)r.GetByte(3);
					record.UserID = r.GetString(4);
					record.ID = r.GetInt32(5);
					ans.Add(record);
				}
			}
			catch
			{ }
			finally
			{
				if (r != null && !r.IsClosed) r.Close();
			}
			return ans.ToArray();
		}

		/// <summary>
		/// Links each answer to a category through the Categories_Questions row that has the same
		/// qid and type. DISTINCT leaves one entry per user and category pair, however many answers
		/// the user gave in that category.
		/// </summary>
		public Data.UserAnswer[] GetAnswersList()
		{
			List<Data.UserAnswer> list = new List<Profile.DAL.Data.UserAnswer>();
			string sql = "SELECT DISTINCT Answers.userid, Categories.name, Categories.description, Categories.id "
				+ "FROM         ((Answers INNER JOIN Categories_Questions ON "
				+ "Answers.qid = Categories_Questions.qid AND "
				+ "Answers.type = Categories_Questions.type) INNER JOIN "
				+ "Categories ON Categories_Questions.catid = Categories.id)";
			OleDbCommand cmd = base.GetCommand(sql);
			OleDbDataReader r = null;
			try
			{
				r = cmd.ExecuteReader();
				while (r.Read())
				{
					// The inner catch skips a row that fails to convert, for example a NULL name
					// or description, which makes GetString throw, and lets the loop go on to the
					// next row.
					try
					{
						Profile.DAL.Data.UserAnswer ans = new Data.UserAnswer(r.GetString(0), r.GetString(1), r.GetString(2), r.GetInt32(3));
						list.Add(ans);
					}
					catch { }
				}
			}
			catch { }
			finally
			{
				if (r != null)
					r.Close();
			}
			return list.ToArray();
		}
	}
}
