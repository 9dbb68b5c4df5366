/*
 * Reads and writes profile questions through OleDb, using one table per question type and a shared
 * Question_List_Item table for list entries. Table names are built from the QAType name with a
 * Question_ prefix and the base class's InitTablePrefix. Each question insert and update adds the
 * three shared values through setParam, then the type's own values, and for updates the row ID
 * last, because OleDb binds parameters by position in the order of the column list followed by the
 * WHERE clause. Question selects go through getQuestionFromTable, which reads columns by position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using Profile.DAL.Data;

namespace Profile.DAL
{
  internal class ProfileQuestionDB : WB.Library.Data.OleDbDomainBase, IProfileQuestionDB
  {
    /// <summary>
    /// Commands run on the connection held by cnn, which the caller opens first, as the managers do
    /// before they use a DB class.
    /// </summary>
    public ProfileQuestionDB(ProfileConnectionManager cnn)
      : base(cnn.Manager)
    {
    }

    /// <summary>
    /// Fills question, obligatory and title in that order; the title column receives SubCategory,
    /// sent as a 50-character Char value.
    /// </summary>
    private void setParam(OleDbCommand cmd, QuestionBase qb)
    {
      SetParameter(ref cmd, OleDbType.WChar, qb.Question);
      SetParameter(ref cmd, OleDbType.Boolean, qb.Obligatory);
      SetParameter(ref cmd, OleDbType.Char, 50, qb.SubCategory);
    }

    /// <summary>
    /// E.g. QAType.Number gives "Question_Number", so renaming an enum member changes the table it
    /// points to.
    /// </summary>
    private string getTable(QAType type)
    {
      return "Question_" + type.ToString();
    }

    /// <summary>
    /// Column positions differ by type: Object and YesNo rows read the ID from 0, Obligatory from 1
    /// and the text from 3, while Text rows take the text from 6. A type missing from the switch
    /// gives null, and its rows are dropped.
    /// </summary>
    private object[] getQuestionFromTable(QAType type, DataTable tbl)
    {
      List<object> lst = new List<object>();

      for (int i = 0; i < tbl.Rows.Count; i++)
      {
        DataRow r = tbl.Rows[i];
        object obj = null;

        switch (type)
        {
          case QAType.DateTime:
            obj = new QuestionDateTime((int)r[0], (string)r[5], (bool)r[3],
              (DateTime)r[2], (DateTime)r[1]);
            break;
          case QAType.List:
            obj = new QuestionList((int)r[0], (string)r[5], (bool)r[3],
              (int)r[2], (int)r[1]);
            break;
          case QAType.Number:
            obj = new QuestionNumber((int)r[0], (string)r[5], (bool)r[3],
              (int)r[2], (int)r[1]);
            break;
          case QAType.Object:
            obj = new QuestionObject((int)r[0], (string)r[3], (bool)r[1]);
            break;
          case QAType.Text:
            obj = new QuestionText((int)r[0], (string)r[6], (bool)r[4],
              (int)r[3], (int)r[2], (int)r[1]);
            break;
          case QAType.YesNo:
            obj = new QuestionYesNo((int)r[0], (string)r[3], (bool)r[1]);
            break;
        }

        if (obj != null)
        {
          (obj as QuestionBase).SubCategory = r[r.ItemArray.Length - 2].ToString();
          lst.Add(obj);
        }
      }

      return lst.ToArray();
    }

    public bool Create(QuestionDateTime ques)
    {
      // The column names must line up with setParam's three values followed by MIN and MAX.
      OleDbCommand cmd = GetInsert(InitTablePrefix + "Question_DateTime",
        new string[] { "[question]", "[obligatory]", "[title]","[MIN]","[MAX]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Date, ques.Minimum);
      SetParameter(ref cmd, OleDbType.Date, ques.Maximum);

      return ExeCommand(cmd);
    }

    public bool Create(QuestionList ques)
    {
      // Stores the list text and the selection bounds; the items themselves go to
      // Question_List_Item through CreateItem.
      OleDbCommand cmd = GetInsert(InitTablePrefix + "Question_List",
        new string[] { "[question]", "[obligatory]", "[title]", "[minselect]","[maxselect]","[list]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Integer, ques.MinimumSelection);
      SetParameter(ref cmd, OleDbType.Integer, ques.MaximumSelection);
      SetParameter(ref cmd, OleDbType.WChar, ques.List);

      return ExeCommand(cmd);
    }

    public bool Create(QuestionNumber ques)
    {
      OleDbCommand cmd = GetInsert(InitTablePrefix + "Question_Number",
        new string[] { "[question]", "[obligatory]", "[title]","[min]", "[max]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Integer, ques.Minimum);
      SetParameter(ref cmd, OleDbType.Integer, ques.Maximum);

      return ExeCommand(cmd);
    }

    public bool Create(QuestionObject ques)
    {
      OleDbCommand cmd = GetInsert(InitTablePrefix + "Question_Object",
        new string[] { "[question]", "[obligatory]", "[title]" });

      setParam(cmd, ques);

      return ExeCommand(cmd);
    }

    public bool Create(QuestionText ques)
    {
      OleDbCommand cmd = GetInsert(InitTablePrefix + "Question_Text",
        new string[] { "[question]", "[obligatory]", "[title]", "[minlen]","[maxlen]","[flag]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Integer, ques.MinLength);
      SetParameter(ref cmd, OleDbType.Integer, ques.MaxLength);
      SetParameter(ref cmd, OleDbType.Integer, ques.Flags);

      return ExeCommand(cmd);
    }

    public bool Create(QuestionYesNo ques)
    {
      OleDbCommand cmd = GetInsert(InitTablePrefix + "Question_YesNo",
        new string[] { "[question]", "[obligatory]", "[title]" });

      setParam(cmd, ques);

      return ExeCommand(cmd);
    }

    public object GetQuestion(QAType type, int id)
    {
      string tbl = getTable(type);
      string[] fields = Common.getFields(type);

      string where = GetWhere("[id]");
      OleDbCommand cmd = GetSelect(InitTablePrefix + tbl, where, fields);
      // The ID is the only parameter and fills the single placeholder from GetWhere.
      SetParameter(ref cmd, OleDbType.Integer, id);

      DataTable res = GetData(cmd);
      object[] objs = getQuestionFromTable(type, res);
      // Returns the first mapped row, or null when nothing matched.
      if (objs == null || objs.Length == 0)
      {
        return null;
      }
      else
      {
        return objs[0];
      }
    }

    public object[] GetQuestion(QAType type)
    {
      string tbl = getTable(type);
      string[] fields = Common.getFields(type);

      // A null WHERE selects every question of the type.
      OleDbCommand cmd = GetSelect(InitTablePrefix + tbl, null, fields );
      DataTable res = GetData(cmd);

      return getQuestionFromTable(type, res);
    }

    public bool Delete(QAType type, int id)
    {
      string where = GetWhere("[id]");
      OleDbCommand cmd = GetDelete(InitTablePrefix + getTable(type), where);
      SetParameter(ref cmd, OleDbType.Integer, id);

      return ExeCommand(cmd);
    }

    public bool Update(QuestionDateTime ques)
    {
      string where = GetWhere("[id]");
      OleDbCommand cmd = GetUpdate(InitTablePrefix + "Question_DateTime", where,
        new string[] { "[question]", "[obligatory]", "[title]", "[MIN]", "[MAX]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Date, ques.Minimum);
      SetParameter(ref cmd, OleDbType.Date, ques.Maximum);
      // The ID is bound last to fill the WHERE placeholder after the SET values.
      SetParameter(ref cmd, OleDbType.Integer, ques.ID);

      return ExeCommand(cmd);
    }

    public bool Update(QuestionList ques)
    {
      string where = GetWhere("[id]");
      OleDbCommand cmd = GetUpdate(InitTablePrefix + "Question_List", where,
        new string[] { "[question]", "[obligatory]", "[title]", "[minselect]", "[maxselect]", "[list]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Integer, ques.MinimumSelection);
      SetParameter(ref cmd, OleDbType.Integer, ques.MaximumSelection);
      SetParameter(ref cmd, OleDbType.WChar, ques.List);
      SetParameter(ref cmd, OleDbType.Integer, ques.ID);

      return ExeCommand(cmd);
    }

    public bool Update(QuestionNumber ques)
    {
      string where = GetWhere("[id]");
      OleDbCommand cmd = GetUpdate(InitTablePrefix + "Question_Number", where,
        new string[] { "[question]", "[obligatory]", "[title]", "[min]", "[max]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Integer, ques.Minimum);
      SetParameter(ref cmd, OleDbType.Integer, ques.Maximum);
      SetParameter(ref cmd, OleDbType.Integer, ques.ID);

      return ExeCommand(cmd);
    }

    public bool Update(QuestionObject ques)
    {
      string where = GetWhere("[id]");
      OleDbCommand cmd = GetUpdate(InitTablePrefix + "Question_Object", where,
        new string[] { "[question]", "[obligatory]", "[title]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Integer, ques.ID);

      return ExeCommand(cmd);
    }

    public bool Update(QuestionText ques)
    {
      string where = GetWhere("[id]");
      OleDbCommand cmd = GetUpdate(InitTablePrefix + "Question_Text", where,
        new string[] { "[question]", "[obligatory]", "[title]", "[minlen]", "[maxlen]", "[flag]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Integer, ques.MinLength);
      SetParameter(ref cmd, OleDbType.Integer, ques.MaxLength);
      SetParameter(ref cmd, OleDbType.Integer, ques.Flags);
      SetParameter(ref cmd, OleDbType.Integer, ques.ID);

      return ExeCommand(cmd);
    }

    public bool Update(QuestionYesNo ques)
    {
      string where = GetWhere("[id]");
      OleDbCommand cmd = GetUpdate(InitTablePrefix + "Question_YesNo", where,
        new string[] { "[question]", "[obligatory]", "[title]" });

      setParam(cmd, ques);
      SetParameter(ref cmd, OleDbType.Integer, ques.ID);

      return ExeCommand(cmd);
    }

    public bool CreateItem(QuestionListItem item)
    {
      OleDbCommand cmd = GetInsert(InitTablePrefix + "Question_List_Item",
        new string[] { "[listid]", "[item]", "[priority]" });
      SetParameter(ref cmd, OleDbType.Integer, item.ListID);
      // Item text is sent as a 255-character Char value.
      SetParameter(ref cmd, OleDbType.Char, 255, item.Item);
      SetParameter(ref cmd, OleDbType.Integer, item.Priority);

      return ExeCommand(cmd);
    }

    public bool DeleteItem(int itemid)
    {
      string where = GetWhere("[id]");

      OleDbCommand cmd = GetDelete(InitTablePrefix + "Question_List_Item", where);
      SetParameter(ref cmd, OleDbType.Integer, itemid);

      return ExeCommand(cmd);
    }

    public bool DeleteItemAll(int listid)
    {
      // Deletes every item of one list, keyed on listid instead of the item ID.
      string where = GetWhere("[listid]");

      OleDbCommand cmd = GetDelete(InitTablePrefix + "Question_List_Item", where);
      SetParameter(ref cmd, OleDbType.Integer, listid);

      return ExeCommand(cmd);
    }

    public bool UpdateItemPriority(int itemid, int newPriority)
    {
      string where = GetWhere("[id]");

      OleDbCommand cmd = GetUpdate(InitTablePrefix + "Question_List_Item", where,
        new string[] { "[priority]" });
      // The new priority comes before the item ID: SET value first, WHERE value second.
      SetParameter(ref cmd, OleDbType.Integer, newPriority);
      SetParameter(ref cmd, OleDbType.Integer, itemid);

      return ExeCommand(cmd);
    }

    public bool UpdateItem(QuestionListItem item)
    {
      string where = GetWhere("[id]");

      OleDbCommand cmd = GetUpdate(InitTablePrefix + "Question_List_Item", where,
        new string[] { "[listid]", "[item]", "[priority]" });
      SetParameter(ref cmd, OleDbType.Integer, item.ListID);
      SetParameter(ref cmd, OleDbType.Char, 255, item.Item);
      SetParameter(ref cmd, OleDbType.Integer, item.Priority);
      SetParameter(ref cmd, OleDbType.Integer, item.ID);

      return ExeCommand(cmd);
    }

    public QuestionListItem GetItem(int itemid)
    {
      QuestionListItem item = null;
      string where = GetWhere("[id]");

      OleDbCommand cmd = GetSelect(InitTablePrefix + "Question_List_Item", where,
        new string[] { "[id]", "[listid]", "[item]", "[priority]" });
      SetParameter(ref cmd, OleDbType.Integer, itemid);

      // Any exception during the read is caught and leaves item null, so null covers both a
      // missing row and a failed read.
      OleDbDataReader rdr = null;
      try
      {
        rdr = cmd.ExecuteReader();
        // If several rows came back, the last one read would be returned.
        while (rdr.Read())
        {
          item = new QuestionListItem(rdr.GetInt32(0), rdr.GetInt32(1), rdr.GetString(2), rdr.GetInt32(3));
        }
        rdr.Close();
      }
      catch
      {
      }
      finally
      {
        // Closes the reader only when the try block did not reach its own Close.
        if (rdr != null && !rdr.IsClosed)
        {
          rdr.Close();
        }
      }

      return item;
    }

    public QuestionListItem[] GetItemsOf(int listid)
    {
      List<QuestionListItem> lst = new List<QuestionListItem>();
      string where = GetWhere("[listid]");

      OleDbCommand cmd = GetSelect(InitTablePrefix + "Question_List_Item", where,
        new string[] { "[id]", "[listid]", "[item]", "[priority]" });
      SetParameter(ref cmd, OleDbType.Integer, listid);

      OleDbDataReader rdr = null;
      // An exception stops the read, and the items collected so far are still returned.
      try
      {
        rdr = cmd.ExecuteReader();
        while (rdr.Read())
        {
          lst.Add(new QuestionListItem(rdr.GetInt32(0), rdr.GetInt32(1), rdr.GetString(2), rdr.GetInt32(3)));
        }
      }
      catch
      {
      }
      finally
      {
        // Closes the reader on both normal exit and exception.
        if (rdr != null && !rdr.IsClosed)
        {
          rdr.Close();
        }
      }

      return lst.ToArray();
    }
  }
}
