/*
 * Reads and writes the searching table over a profile connection, using the base class helpers to
 * build parameterized select, insert, update and delete commands. OleDb parameters are positional,
 * so each SetParameter sequence must follow the column order given to the command builder, with
 * the where value last in Update. Read methods swallow exceptions and fall back to -1, null or the
 * rows read so far.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using WB.Library.Data;
using Profile.DAL.Data;

namespace Profile.DAL {
  internal class ProfileSearchingDB :
          OleDbDomainBase, IProfileSearchingDB {

    public ProfileSearchingDB(ProfileConnectionManager cnn) : base(cnn.Manager) { }

    /// <summary>
    /// Reader ordinals 0 to 3 follow the column order passed to GetSelect; type is stored as a byte
    /// and cast back to QAType. A failure part way through returns the rows already read.
    /// </summary>
    public Searching[] GetSearchingList() {
      OleDbCommand cmd;

      OleDbDataReader reader = null;

      List<Searching> l = new List<Searching>();

      cmd = GetSelect(Searching.TABLE_NAME, null,
                                    Searching.TABLE_FIELD_ID,
                                    Searching.TABLE_FIELD_QUESTIONID,
                                    Searching.TABLE_FIELD_TYPE,
                                    Searching.TABLE_FIELD_TEXT
                                    );

      try {
        reader = cmd.ExecuteReader();

        while (reader.Read()) {
          l.Add(new Searching(reader.GetInt32(0), reader.GetInt32(1), (QAType)reader.GetByte(2), reader.GetString(3)));
        }
      } catch { } finally {
        if ((reader != null) && (!reader.IsClosed)) {
          reader.Close();
        }
      }

      return l.ToArray();
    }

    public bool Exist(int qid, QAType type) {
      return IndexOf(qid, type) != -1;
    }

    /// <summary>
    /// When no row matches, ExecuteScalar gives null, the int cast throws, and the empty catch
    /// leaves -1; with several matches the first row's ID is returned.
    /// </summary>
    public int IndexOf(int qid, QAType type) {

      int ret = -1;

      string where = GetWhere("AND", Searching.TABLE_FIELD_QUESTIONID,
                                    Searching.TABLE_FIELD_TYPE
                                    );

      OleDbCommand cmd = GetSelect(Searching.TABLE_NAME,
                                    where,
                                    Searching.TABLE_FIELD_ID);

      SetParameter(ref cmd, OleDbType.Integer, qid);
      // The type goes in as a tiny integer, matching how GetSearchingList reads it back as a byte.
      SetParameter(ref cmd, OleDbType.TinyInt, (byte)type);
      object obj;

      try {
        obj = cmd.ExecuteScalar();

        if (obj != DBNull.Value) {
          ret = (int)obj;
        }

      } catch  { }

      return ret;
    }

    /// <summary>
    /// Returns null when the ID has no row, the value is DBNull, or the query fails.
    /// </summary>
    public string GetText(int id) {
      string ret = null;

      string where = GetWhere(Searching.TABLE_FIELD_ID);

      OleDbCommand cmd = GetSelect(Searching.TABLE_NAME, where,
                                    Searching.TABLE_FIELD_TEXT);

      SetParameter(ref cmd, OleDbType.Integer, id);

      object obj;

      try {
        obj = cmd.ExecuteScalar();

        if (obj != DBNull.Value) {
          ret = (string) obj;
        }

      } catch { }

      return ret;
    }

    public bool Create(Searching srch) {

      OleDbCommand cmd = GetInsert(Searching.TABLE_NAME,
                                    Searching.TABLE_FIELD_QUESTIONID,
                                    Searching.TABLE_FIELD_TYPE,
                                    Searching.TABLE_FIELD_TEXT
                                        );

      SetParameter(ref cmd, OleDbType.Integer, srch.QuestionID);
      SetParameter(ref cmd, OleDbType.TinyInt, (byte)srch.Type);
      // Text is bound as a 50-character wide string.
      SetParameter(ref cmd, OleDbType.WChar, 50, srch.Text);

      return ExeCommand(cmd);
    }

    public bool Update(Searching srch) {
      string where = GetWhere(Searching.TABLE_FIELD_ID);

      OleDbCommand cmd = GetUpdate(Searching.TABLE_NAME,
                                    where,
                                    Searching.TABLE_FIELD_QUESTIONID,
                                    Searching.TABLE_FIELD_TYPE,
                                    Searching.TABLE_FIELD_TEXT
                                        );

      SetParameter(ref cmd, OleDbType.Integer, srch.QuestionID);
      SetParameter(ref cmd, OleDbType.TinyInt, (byte)srch.Type);
      SetParameter(ref cmd, OleDbType.WChar, 50, srch.Text);
      // ID is bound after the three SET values, for the where placeholder.
      SetParameter(ref cmd, OleDbType.Integer, srch.ID);

      return ExeCommand(cmd);
    }

    public bool Remove(int id) {
      string where = GetWhere(Searching.TABLE_FIELD_ID);

      OleDbCommand cmd = GetDelete(Searching.TABLE_NAME, where);

      SetParameter(ref cmd, OleDbType.Integer, id);
      return ExeCommand(cmd);
    }
  }
}
