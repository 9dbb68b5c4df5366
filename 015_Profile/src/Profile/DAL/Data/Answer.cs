/*
 * Holds user answers: UserAnswer is a plain record of a user, a name, a description and a category
 * ID, and QuestionAnswer is one answer to a question, with column-name constants for the Answers
 * table and a constructor that builds it from a posted field key.
 */
using System;
using System.Collections.Generic;

namespace Profile.DAL.Data {
  public class UserAnswer {
    public string UserID;
    public string Name;
    public string Description;
    public int CategoryID;

    public UserAnswer(
            string user,
            string name,
            string desc,
            int catid
            ) {
      this.CategoryID = catid;
      this.UserID = user;
      this.Name = name;
      this.Description = desc;
    }
  }

  public class QuestionAnswer {
    public const string TABLE_NAME = "[Answers]";
    public const string TABLE_FIELD_ID = "[id]";
    public const string TABLE_FIELD_USERID = "[userid]";
    public const string TABLE_FIELD_ANSWER = "[answer]";
    public const string TABLE_FIELD_QUESTIONID = "[qid]";
    public const string TABLE_FIELD_TYPE = "[type]";
    public const string TABLE_FIELD_DATETIME = "[time]";
    public const string TABLE_FIELD_FILENAME = "[file]";

    #region Fields
    private int _QuestionID;
    /// <summary>
    /// Set only by the parsing constructor, to the list item ID for listitem keys and to -1
    /// otherwise; the parameterless constructor leaves it 0.
    /// </summary>
    public readonly int ItemID;

    private QAType _Type;

    private string _Answer;
    private byte[] _data;
    private DateTime _DateTime;
    private string _UserID;
    /// <summary>
    /// -1 and Guid.Empty stay until set through ID and Filename.
    /// </summary>
    private int _id = -1;
    private Guid _file = Guid.Empty;
    #endregion

    public QuestionAnswer() { }

    /// <summary>
    /// The key is split on underscores: question_Text_4 gives type Text and question ID 4, while
    /// question_listitem_7.3 gives type List, question ID 7 and item ID 3. The listitem check is
    /// case-sensitive, but other type names are parsed ignoring case. Fewer than three parts throws
    /// IndexOutOfRangeException and a non-numeric ID throws FormatException.
    /// </summary>
    public QuestionAnswer(
        string user,
        string question_TYPE_ID,
        string ans
      ) {
      string[] q = question_TYPE_ID.Split('_');

      if (q[1].Equals("listitem")) {
        this.ItemID = int.Parse(q[2].Split('.')[1]);
        this._QuestionID = int.Parse(q[2].Split('.')[0]);
        this._Type = QAType.List;
      } else {
        this.ItemID = -1;
        this._Type = Common.ParseQAType(q[1]);
        this._QuestionID = int.Parse(q[2]);
      }

      this._Answer = ans;
      // Stamped with the local time at construction.
      this._DateTime = DateTime.Now;
      this._UserID = user;
    }

    #region Properties
    public byte[] Data {
      get { return this._data; }
      set { this._data = value; }
    }

    public Guid Filename {
      get { return this._file; }
      set { this._file = value; }
    }

    public int ID {
      get { return this._id; }
      set { this._id = value; }
    }

    public int QuestionID {
      get { return this._QuestionID; }
      set { this._QuestionID = value; }
    }

    public string UserID {
      get { return this._UserID; }
      set { this._UserID = value; }
    }

    public QAType Type {
      get { return this._Type; }
      set { this._Type = value; }
    }

    public string Answer {
      get { return this._Answer; }
      set { this._Answer = value; }
    }

    public DateTime DateTime {
      get { return this._DateTime; }
      set { this._DateTime = value; }
    }
    #endregion

  }
}
