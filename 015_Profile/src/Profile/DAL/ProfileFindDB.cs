/*
 * Searches stored data for a question by text. GetItemsFromList returns the ids of list items
 * whose text contains the search string, ignoring case. GetAnswers returns the answers to a
 * question that match the search, and splits list-type answers into one entry per matched item.
 * Both methods drop any exception and return whatever they collected up to that point.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;

namespace Profile.DAL
{
	internal class ProfileFindDB : WB.Library.Data.OleDbDomainBase, IProfileFindDB
	{
		public ProfileFindDB(ProfileConnectionManager cnn)
			: base(cnn.Manager)
		{
		}

		public int[] GetItemsFromList(int qid, string search)
		{
			List<int> ret = new List<int>();
			string where = GetWhere("[listid]");
			OleDbCommand cmd = base.GetSelect("[Question_List_Item]", where, "[id]", "[item]");
			// The question id is bound as BigInt against [listid], so it selects the items of that
			// question's list.
			SetParameter(ref cmd, OleDbType.BigInt, qid);
			OleDbDataReader r = null;
			string str;
			try
			{
				r = cmd.ExecuteReader();
				while (r.Read())
				{
					str = r.GetString(1);
					// The match ignores case through ToLower. An empty search matches every item,
					// because IndexOf("") is 0.
					if (str.ToLower().IndexOf(search.ToLower()) != -1)
						ret.Add(r.GetInt32(0));
				}
			}
			catch { }
			finally
			{
				if (r != null && !r.IsClosed)
					r.Close();
			}
			return ret.ToArray();
		}

		public Data.QuestionAnswer[] GetAnswers(int qid, QAType type, string search)
		{
			List<Data.QuestionAnswer> ret = new List<Profile.DAL.Data.QuestionAnswer>();
			string where = GetWhere("AND", "[qid]", "[type]");
			OleDbCommand cmd = base.GetSelect("[Answers]", where, "[answer]", "[time]", "[userid]");
			SetParameter(ref cmd, OleDbType.BigInt, qid);
			SetParameter(ref cmd, OleDbType.TinyInt, type);
			OleDbDataReader r = null;
			string str;
			try
			{
				r = cmd.ExecuteReader();
				while (r.Read())
				{
					str = r.GetString(0);
					// For list questions, both the search and the stored answer are split on ';'
					// and compared as exact strings. For example, the search "3;7" against the
					// answer "1;3;5" matches only "3" and yields a single record.
					if (type == QAType.List)
					{
						string[] items = search.Split(';');
						string[] collection = str.Split(';');
						string[] arr = itemsFoundIn(items, collection);
						if (arr.Length > 0)
						{
							for (int i = 0; i < arr.Length; i++)
							{
								// Each matched item becomes its own record, built from the user
								// id, the string 'question_listitem_<qid>.<item>' and "on"; only
								// the time is filled in afterward.
								Profile.DAL.Data.QuestionAnswer qa = new Profile.DAL.Data.QuestionAnswer(r.GetString(2), string.Format("question_listitem_{0}.{1}", qid, arr[i]), "on");
								qa.DateTime = r.GetDateTime(1);
								ret.Add(qa);
							}
						}
					}
					else if (str.ToLower().IndexOf(search.ToLower()) != -1)
					{
						Profile.DAL.Data.QuestionAnswer qa = new Profile.DAL.Data.QuestionAnswer();
						qa.Answer = str;
						qa.DateTime = r.GetDateTime(1);
						qa.UserID = r.GetString(2);
						qa.QuestionID = qid;
						qa.Type = type;
						ret.Add(qa);
					}
				}
			}
			catch { }
			finally
			{
				if (r != null && !r.IsClosed)
					r.Close();
			}
			return ret.ToArray();
		}

		/// <summary>
		/// Keeps the order of items, and an item that appears twice in items is returned twice if
		/// it is found in collection.
		/// </summary>
		private string[] itemsFoundIn(string[] items, string[] collection)
		{
			List<string> ret = new List<string>();
			for (int i = 0; i < items.Length; i++)
			{
				if (Array.IndexOf<string>(collection, items[i]) != -1)
					ret.Add(items[i]);
			}
			return ret.ToArray();
		}
	}
}
