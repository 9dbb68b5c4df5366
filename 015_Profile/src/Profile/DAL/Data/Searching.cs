/*
 * A search option row: which question, of which type, is offered for searching and the text shown
 * for it, with the searching table's column names.
 */
using System;
using System.Data.OleDb;
using WB.Library.Data;

namespace Profile.DAL.Data {
  public class Searching {
    public const string TABLE_NAME = "[searching]";
    public const string TABLE_FIELD_ID = "[id]";
    public const string TABLE_FIELD_QUESTIONID = "[qid]";
    public const string TABLE_FIELD_TYPE = "[type]";
    public const string TABLE_FIELD_TEXT = "[text]";

    private int _id;
    private int _qid;
    private string _text;
    private QAType _type;

    public Searching(int id, int qid, QAType type, string text) {
      this._id = id;
      this._qid = qid;
      this._type = type;
      this._text = text;
    }

    /// <summary>
    /// Without an ID the row gets -1; ProfileSearchingDB.Create does not send ID, so that value is
    /// not written.
    /// </summary>
    public Searching(int qid, QAType type, string text) : this(-1, qid, type, text) { }

    public string Text {
      get { return _text; }
      set { _text = value; }
    }

    public int ID {
      get { return _id; }
      set { _id = value; }
    }

    public int QuestionID {
      get { return _qid; }
      set { _qid = value; }
    }

    public QAType Type {
      get { return _type; }
      set { _type = value; }
    }
  }
}
