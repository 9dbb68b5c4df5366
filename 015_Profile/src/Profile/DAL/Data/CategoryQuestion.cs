/*
 * Links a question of a given type to a category with a priority, and names the
 * Categories_Questions table and its columns for queries built elsewhere.
 */
using System;
using System.Data.OleDb;
using WB.Library.Data;

namespace Profile.DAL.Data {
  public class CategoryQuestion  {
    #region Fields
    public const string TABLE_NAME = "[Categories_Questions]";
    public const string TABLE_FIELD_ID = "[id]";
    public const string TABLE_FIELD_CATEGORY_ID = "[catid]";
    public const string TABLE_FIELD_QUESTION_ID = "[qid]";
    public const string TABLE_FIELD_TYPE = "[type]";
    public const string TABLE_FIELD_PRIORITY = "[priority]";

    private int _id;
    private int _catid;
    private int _qid;
    private int _pri;
    private QAType _type;
    #endregion

    #region Constructors
    /// <summary>
    /// The shorter constructors chain to the five-argument one with index 0, and with priority 0
    /// when none is given, so ID stays 0 until set.
    /// </summary>
    public CategoryQuestion(int catid, int quesid, QAType type) : this(0, catid, quesid, type, 0) { }

    public CategoryQuestion(
        int catid,
        int quesid,
        QAType type,
        int priority
      ) : this(0, catid, quesid, type, priority) { }

    public CategoryQuestion(
        int index,
        int catid,
        int quesid,
        QAType type,
        int priority
      ) {
      this._catid = catid;
      this._qid = quesid;
      this._type = type;
      this._pri = priority;
      this._id = index;
    }
    #endregion

    #region Properties
    public QAType Type {
      get { return this._type; }
      set { this._type = value; }
    }

    public int Priority {
      get { return this._pri; }
      set { this._pri = value; }
    }

    public int ID {
      get { return this._id; }
      set { this._id = value; }
    }

    public int CategoryID {
      get { return this._catid; }
      set { this._catid = value; }
    }

    public int QuestionID {
      get { return this._qid; }
      set { this._qid = value; }
    }
    #endregion
  }
}
