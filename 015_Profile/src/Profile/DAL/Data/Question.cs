/*
 * Models for profile questions and list items. QuestionBase carries the ID, question text,
 * obligatory flag and subcategory title shared by the question classes; each subclass adds its own
 * limits, names its table and columns, and reports a fixed QAType. QuestionListItem rows belong to
 * a list question through ListID and carry a priority. Common.getFields and getFieldsValue read
 * these column constants and properties to build matching column and value arrays per type.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using WB.Library.Data;

namespace Profile.DAL.Data {
  /// <summary>
  /// One entry of a list question; ListID holds the owning list's ID.
  /// </summary>
  public class QuestionListItem  {
    #region Fields
    public const string TABLE_NAME = "[Question_List_Item]";
    public const string TABLE_FIELD_ID = "[id]";
    public const string TABLE_FIELD_LISTID = "[listid]";
    public const string TABLE_FIELD_ITEM = "[item]";
    public const string TABLE_FIELD_PRIORITY = "[priority]";
    private string _item;
    private int _id;
    private int _listid;
    private int _pri;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructors without an id leave ID 0 and those without a priority leave Priority 0; ID and
    /// ListID cannot change after construction.
    /// </summary>
    public QuestionListItem(
        int listid,
        string item
      ) {
      this._listid = listid;
      this._item = item;
    }

    public QuestionListItem(int listid, string item, int priority) {
      this._listid = listid;
      this._item = item;
      this._pri = priority;
    }

    public QuestionListItem(
          int id,
          int listid,
          string item
         ) {
      this._id = id;
      this._listid = listid;
      this._item = item;
    }
    public QuestionListItem(
        int id,
        int listid,
        string item,
        int priority
      ) {
      this._id = id;
      this._listid = listid;
      this._item = item;
      this._pri = priority;
    }
    #endregion

    #region Properties
    public int Priority {
      get { return this._pri; }
      set { this._pri = value; }
    }

    public int ID { get { return this._id; } }
    public int ListID { get { return this._listid; } }
    public string Item {
      get { return this._item; }
      set { this._item = value; }
    }
    #endregion
  }
  /// <summary>
  /// Has no Type property; each subclass declares its own non-virtual Type, so code holding a
  /// QuestionBase reference must get the type elsewhere, as Common.getFieldsValue does through its
  /// type argument.
  /// </summary>
  public class QuestionBase {
    #region Fields
    private string _question;
    private bool _obligatory;
    /// <summary>
    /// Stays -1 when built without an id.
    /// </summary>
    private int _id = -1;
    /// <summary>
    /// Backs SubCategory and maps to each subclass's [title] column; starts empty rather than null.
    /// </summary>
    private string _title = "";
    #endregion

    #region Constructors
    public QuestionBase(string question) {
      this._question = question;
    }

    public QuestionBase(string question, bool obligatory) {
      this._question = question;
      this._obligatory = obligatory;
    }

    /// <summary>
    /// Takes the ID of an existing row; the other two constructors leave ID -1.
    /// </summary>
    public QuestionBase(
            int id,
            string question,
            bool obligatory
             ) {
      this._question = question;
      this._id = id;
      this._question = question;
      this._obligatory = obligatory;
    }
    #endregion

    #region Properties
    public string SubCategory {
      get { return this._title; }
      set { this._title = value; }
    }

    public bool Obligatory {
      get { return this._obligatory; }
      set { this._obligatory = value; }
    }

    public string Question {
      get { return this._question; }
      set { this._question = value; }
    }

    public int ID {
      get { return this._id; }
      set { this._id = value; }
    }
    #endregion
  }

  /// <summary>
  /// Date question whose earliest and latest dates go to the MIN and MAX columns;
  /// Common.getFieldsValue writes them as month/day/year strings.
  /// </summary>
  public class QuestionDateTime : QuestionBase {
    #region Fields
    public const string TABLE_NAME = "[Question_DateTime]";
    public const string TABLE_FIELD_ID = "[id]";
    public const string TABLE_FIELD_QUESTION = "[question]";
    public const string TABLE_FIELD_OBLIGATORY = "[obligatory]";
    public const string TABLE_FIELD_MIN = "[MIN]";
    public const string TABLE_FIELD_MAX = "[MAX]";
    public const string TABLE_FIELD_SUBCATEGORY = "[title]";
    private DateTime _min;
    private DateTime _max;
    #endregion

    #region Constructors
    /// <summary>
    /// Limits stay at DateTime.MinValue and the obligatory flag false when only the text is given.
    /// </summary>
    public QuestionDateTime(string question) : base(question) { }

    public QuestionDateTime(
        int id,
        string question,
        bool obligatory,
        DateTime min,
        DateTime max
      ) : base(id, question, obligatory) {
      this._min = min;
      this._max = max;
    }

    public QuestionDateTime(
        string question,
        bool obligatory,
        DateTime min,
        DateTime max
      ) : base(question, obligatory) {
      this._min = min;
      this._max = max;
    }

    #endregion

    #region Properties

    public QAType Type { get { return QAType.DateTime; } }

    public DateTime Maximum {
      get { return this._max; }
      set { this._max = value; }
    }

    public DateTime Minimum {
      get { return this._min; }
      set { this._min = value; }
    }
    #endregion
  }
  /// <summary>
  /// Question answered from list items, holding minimum and maximum selection counts in the
  /// minselect and maxselect columns.
  /// </summary>
  public class QuestionList : QuestionBase {
    #region Fields
    public const string TABLE_NAME = "[Question_List]";
    public const string TABLE_FIELD_ID = "[id]";
    public const string TABLE_FIELD_QUESTION = "[question]";
    public const string TABLE_FIELD_OBLIGATORY = "[obligatory]";
    public const string TABLE_FIELD_MINSELECT = "[minselect]";
    public const string TABLE_FIELD_MAXSELECT = "[maxselect]";
    public const string TABLE_FIELD_LIST = "[list]";
    public const string TABLE_FIELD_SUBCATEGORY = "[title]";
    private int _min;
    private int _max;
    /// <summary>
    /// Only the five-argument constructor sets it; otherwise it stays empty. Common.getFields has
    /// no entry for the list column, so that path does not carry it.
    /// </summary>
    private string _list = "";
    #endregion

    #region Constructors

    /// <summary>
    /// Selection counts default to 0 when only the text is given.
    /// </summary>
    public QuestionList(string question) : base(question) { }

    public QuestionList(
       int id,
       string question,
       bool obligatory,
       int min,
       int max
     ) : base(id, question, obligatory) {
      this._min = min;
      this._max = max;
    }

    public QuestionList(
         string question,
         bool obligatory,
         int min,
         int max
       ) : base(question, obligatory) {
      this._min = min;
      this._max = max;
    }

    public QuestionList(
        string question,
        bool obligatory,
        int min,
        int max,
        string list) : base(question, obligatory) {

      this._min = min;
      this._max = max;
      this._list = list;
    }
    #endregion

    #region Properties
    public string List {
      get { return _list; }
      set { _list = value; }
    }

    public QAType Type { get { return QAType.List; } }
    public int MaximumSelection {
      get { return this._max; }
      set { this._max = value; }
    }

    public int MinimumSelection {
      get { return this._min; }
      set { this._min = value; }
    }
    #endregion
  }
  
  /// <summary>
  /// Numeric question whose integer bounds go to the min and max columns, maximum listed before
  /// minimum in Common.getFields.
  /// </summary>
  public class QuestionNumber : QuestionBase {
    #region Fields
    public const string TABLE_NAME = "[Question_Number]";
    public const string TABLE_FIELD_ID = "[id]";
    public const string TABLE_FIELD_QUESTION = "[question]";
    public const string TABLE_FIELD_OBLIGATORY = "[obligatory]";
    public const string TABLE_FIELD_MIN = "[min]";
    public const string TABLE_FIELD_MAX = "[max]";
    public const string TABLE_FIELD_SUBCATEGORY = "[title]";
    private int _min;
    private int _max;
    #endregion

    #region Constructors
    public QuestionNumber(string question) : base(question) { }

    public QuestionNumber(
        int id,
        string question,
        bool obligatory,
        int min,
        int max
      ) : base(id, question, obligatory) {
      this._min = min;
      this._max = max;
    }

    public QuestionNumber(
        string question,
        bool obligatory,
        int min,
        int max
      ) : base(question, obligatory) {
      this._min = min;
      this._max = max;
    }
    #endregion

    #region Properties

    public QAType Type { get { return QAType.Number; } }
    public int Maximum {
      get { return this._max; }
      set { this._max = value; }
    }

    public int Minimum {
      get { return this._min; }
      set { this._min = value; }
    }
    #endregion
  }

  /// <summary>
  /// Text question with minimum and maximum lengths and an integer flag value, each in its own
  /// column; Common.getFields orders them flag, maxlen, minlen.
  /// </summary>
  public class QuestionText : QuestionBase {
    #region Fields
    public const string TABLE_NAME = "[Question_Text]";
    public const string TABLE_FIELD_ID = "[id]";
    public const string TABLE_FIELD_QUESTION = "[question]";
    public const string TABLE_FIELD_OBLIGATORY = "[obligatory]";
    public const string TABLE_FIELD_MINLEN = "[minlen]";
    public const string TABLE_FIELD_MAXLEN = "[maxlen]";
    public const string TABLE_FIELD_FLAG = "[flag]";
    public const string TABLE_FIELD_SUBCATEGORY = "[title]";
    private int _min;
    private int _max;
    private int _flag;
    #endregion


    #region Constructors
    /// <summary>
    /// Lengths and flags default to 0 when only the text is given.
    /// </summary>
    public QuestionText(string question) : base(question) { }

    public QuestionText(
         int id,
         string question,
         bool obligatory,
         int min,
         int max,
         int flags
       ) : base(id, question, obligatory) {
      this._min = min;
      this._max = max;
      this._flag = flags;
    }

    public QuestionText(
         string question,
         bool obligatory,
         int min,
         int max,
         int flags
       ) : base(question, obligatory) {
      this._min = min;
      this._max = max;
      this._flag = flags;
    }
    #endregion

    #region Properties

    public QAType Type { get { return QAType.Text; } }
    public int MaxLength {
      get { return this._max; }
      set { this._max = value; }
    }

    public int MinLength {
      get { return this._min; }
      set { this._min = value; }
    }

    /// <summary>
    /// Stored as a plain int; no meaning for its bits is defined here.
    /// </summary>
    public int Flags {
      get { return this._flag; }
      set { this._flag = value; }
    }
    #endregion
  }
}
