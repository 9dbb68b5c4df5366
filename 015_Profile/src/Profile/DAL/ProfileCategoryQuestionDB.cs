/*
 * Manages the Categories_Questions link table, which ties a question, identified by its id and
 * QAType, to a category and gives it a priority there. Writes return the result of ExeCommand.
 * Scalar lookups catch every exception and return -1 when no row matches or the query fails. In
 * this table the type is bound as Integer and read back with GetInt32, and the priority is handled
 * as a 16-bit value.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace Profile.DAL
{
	internal class ProfileCategoryQuestionDB : WB.Library.Data.OleDbDomainBase, IProfileCategoryQuestionDB
	{
		public ProfileCategoryQuestionDB(ProfileConnectionManager cnn)
			: base(cnn.Manager)
		{
		}

		public bool Add(Data.CategoryQuestion cq)
		{
			OleDbCommand cmd = base.GetInsert("[Categories_Questions]", "[catid]", "[qid]",
				"[type]", "[priority]");
			SetParameter(ref cmd, OleDbType.Integer, cq.CategoryID);
			SetParameter(ref cmd, OleDbType.Integer, cq.QuestionID);
			SetParameter(ref cmd, OleDbType.Integer, cq.Type);
			SetParameter(ref cmd, OleDbType.SmallInt, cq.Priority);
			return ExeCommand(cmd);
		}

		/// <summary>
		/// Deletes a single link row by its own [id], not by category or question.
		/// </summary>
		public bool Remove(int id)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetDelete("[Categories_Questions]", where);
			SetParameter(ref cmd, OleDbType.Integer, id);
			return ExeCommand(cmd);
		}

		/// <summary>
		/// Deletes every link that belongs to the category, which leaves the category with no
		/// questions.
		/// </summary>
		public bool Clear(int catid)
		{
			string where = GetWhere("[catid]");
			OleDbCommand cmd = base.GetDelete("[Categories_Questions]", where);
			SetParameter(ref cmd, OleDbType.Integer, catid);
			return ExeCommand(cmd);
		}

		/// <summary>
		/// COUNT(*) returns 0 when the category has no links; -1 only means the query failed.
		/// </summary>
		public int Count(int catid)
		{
			string where = GetWhere("[catid]");
			OleDbCommand cmd = base.GetCommand("SELECT COUNT(*) FROM [Categories_Questions] WHERE " + where);
			SetParameter(ref cmd, OleDbType.Integer, catid);
			int count = -1;
			try
			{
				object r = cmd.ExecuteScalar();
				if (r != DBNull.Value)
				{
					count = Convert.ToInt32(r);
				}
			}
			catch
			{
				count = -1;
			}
			return count;
		}

		public bool SetPriority(int id, int priority)
		{
			string where = GetWhere("[id]");
			OleDbCommand cmd = base.GetUpdate("[Categories_Questions]", where, "[priority]");
			SetParameter(ref cmd, OleDbType.SmallInt, priority);
			SetParameter(ref cmd, OleDbType.Integer, id);
			return ExeCommand(cmd);
		}

		/// <summary>
		/// ExecuteScalar returns the first column of the first row, so when there are duplicate
		/// links only one id is returned. When no row matches it returns null; null is not
		/// DBNull.Value, the cast then throws, and the catch still gives -1.
		/// </summary>
		public int IndexOf(int catid, int qid, QAType type)
		{
			string where = GetWhere("AND", "[catid]", "[qid]", "[type]");
			OleDbCommand cmd = base.GetSelect("[Categories_Questions]", where, "[id]");
			SetParameter(ref cmd, OleDbType.Integer, catid);
			SetParameter(ref cmd, OleDbType.Integer, qid);
			SetParameter(ref cmd, OleDbType.Integer, type);
			object r = null;
			int index = -1;
			try
			{
				r = cmd.ExecuteScalar();
				if (r != DBNull.Value)
				{
					index = (int)r;
				}
			}
			catch
			{
				index = -1;
				r = null;
			}
			return index;
		}

		/// <summary>
		/// Returns the category of the first matching link if the question is linked to several
		/// categories. The separate null check means a missing link gives -1 without relying on the
		/// catch.
		/// </summary>
		public int GetCategoryID(int qid, QAType type)
		{
			string where = GetWhere("AND", "[qid]", "[type]");
			OleDbCommand cmd = base.GetSelect("[Categories_Questions]", where, "[catid]");
			SetParameter(ref cmd, OleDbType.Integer, qid);
			SetParameter(ref cmd, OleDbType.Integer, type);
			object r = null;
			int index = -1;
			try
			{
				r = cmd.ExecuteScalar();
			}
			catch
			{
				r = null;
			}
			if (r != null && r != DBNull.Value)
			{
				index = (int)r;
			}
			return index;
		}

		/// <summary>
		/// Answers true when a link with the same category, question and type already exists, using
		/// the inherited Exist on a one-column select.
		/// </summary>
		public bool IsAdded(Data.CategoryQuestion cq)
		{
			string where = GetWhere("AND", "[catid]", "[qid]", "[type]");
			OleDbCommand cmd = base.GetSelect("[Categories_Questions]", where, "[catid]");
			SetParameter(ref cmd, OleDbType.Integer, cq.CategoryID);
			SetParameter(ref cmd, OleDbType.Integer, cq.QuestionID);
			SetParameter(ref cmd, OleDbType.Integer, cq.Type);
			return Exist(cmd);
		}

		public Data.CategoryQuestion[] GetQuestionRef(int catId)
		{
			List<Data.CategoryQuestion> all = new List<Profile.DAL.Data.CategoryQuestion>();
			string where = base.GetWhere("[catid]");
			OleDbCommand cmd = base.GetSelect("[Categories_Questions]", where, "[qid]", "[type]", "[priority]", "[id]");
			SetParameter(ref cmd, OleDbType.Integer, catId);
			OleDbDataReader r = null;
			Data.CategoryQuestion cq;
			try
			{
				r = cmd.ExecuteReader();
				while (r.Read())
				{
					// The type column is read as a 32-bit int and cast to QAType; the priority is
					// read with GetInt16, matching the SmallInt written by Add and SetPriority.
					cq = new Profile.DAL.Data.CategoryQuestion(catId, r.GetInt32(0), (Profile.DAL.QAType)r.GetInt32(1), r.GetInt16(2));
					cq.ID = r.GetInt32(3);
					all.Add(cq);
				}
			}
			catch { }
			finally
			{
				if (r != null && !r.IsClosed) r.Close();
			}
			return all.ToArray();
		}

		
	}
}
