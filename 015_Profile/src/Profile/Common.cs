/*
 * Helpers shared by the profile code: building the HTML option list for search questions from the
 * searching table, deciding category access from a user's keys, parsing question-type names, and
 * turning a question object into a matching pair of column-name and value arrays. The search
 * option keys take the form question_{Type}_{QuestionID}, the same form QuestionAnswer's parsing
 * constructor splits apart. getFields and getFieldsValue are used as a pair: for one QAType they
 * return arrays of equal length whose positions line up column by column.
 */
using System;
using System.Collections.Generic;

using System.Data.OleDb;
using WB.Library;
using System.Drawing.Drawing2D;
using WB.Library.Data;
using Profile.DAL;
using Profile.DAL.Data;
using Profile.DAL.Manager;
using WB.Library.Web;

namespace Profile {
  public class Common {
    public const string LATER = "I'll tell you later";

    #region Methods

    #region For PHP only

    /// <summary>
    /// Each Searching row becomes one option whose shown text is its Text and whose key is built
    /// from the enum name of its Type and its question ID; for a Number question with ID 12 the key
    /// is question_Number_12. Options keep the order GetList returns.
    /// </summary>
    internal static string getSearchOptions(string domain) {
      ProfileSearchingManager psm = new ProfileSearchingManager(domain);

      Searching[] srchs = psm.GetList();

      List<string> list = new List<string>();
      List<string> values = new List<string>();

      for (int i = 0; i < srchs.Length; i++) {
        values.Add(srchs[i].Text);

        list.Add(string.Format(
                "question_{0}_{1}",
                srchs[i].Type,
                srchs[i].QuestionID)
                );
      }

      return HTMLCreator.CreateComboOptions(
              values.ToArray(),
              list.ToArray(),
              -1);
    }

    internal static bool HasAccessToCategory(
            string user,
            string domain,
            int catid
            ) {
      Accounting acc = new Accounting(domain);

      // A master key holder gets access before the category is even read, so the category's denied
      // key cannot block them.
      if (acc.HasMasterKey(user)) return true;

      ProfileCategoryManager pcm = new ProfileCategoryManager(domain);

      Category cat = pcm.Read(catid);


      // The denied key is checked before any grant, so a user holding both the denied key and the
      // access or sysop key is refused.
      if (acc.HasKey(cat.DeniedKey, user)) return false;

      // An empty access key (as on the category list), the access key or the sysop key grants access.
      if (cat.AccessKey == "" || acc.HasKey(cat.AccessKey, user) ||
          acc.HasKey(cat.SysopKey, user)) return true;

      return false;
    }

    internal static bool IsSysop(string user, string domain) {
      Accounting acc = new Accounting(domain);

      return acc.HasMasterKey(user);
    }

    /// <summary>
    /// Matching ignores case, so number and Number both parse; Enum.Parse throws ArgumentException
    /// for a name that is not in QAType.
    /// </summary>
    internal static QAType ParseQAType(string type) {
      return (QAType)Enum.Parse(typeof(QAType), type, true);
    }

    #endregion For PHP only
    /// <summary>
    /// Formats as month/day/year with no zero padding, so month 3 and day 5 give 3/5/ followed by
    /// the year; the time of day is dropped.
    /// </summary>
    internal static string getDatetime(DateTime date) {
      return string.Format("{0}/{1}/{2}", date.Month, date.Day, date.Year);
    }

    /// <summary>
    /// Values come out in the same order as the column names getFields returns for the same type,
    /// so position i of one array belongs to position i of the other. The object must be the
    /// question class matching type or the cast throws InvalidCastException; a type without a case
    /// here returns null.
    /// </summary>
    internal static object[] getFieldsValue(QAType type, object objQuestion) {
      object[] o = null;

      switch (type) {
        case QAType.DateTime:
          QuestionDateTime dt = (QuestionDateTime)objQuestion;

          // DateTime limits are sent as formatted strings, maximum before minimum, matching the
          // MAX then MIN order in getFields.
          o = new object[] { 
            dt.ID,
            Common.getDatetime(dt.Maximum),
            Common.getDatetime(dt.Minimum),
            dt.Obligatory,
            dt.SubCategory,
            dt.Question
          };

          break;
        case QAType.List:
          QuestionList list = (QuestionList)objQuestion;

          o = new object[] { 
            list.ID,
            list.MaximumSelection,
            list.MinimumSelection,
            list.Obligatory,
            list.SubCategory,
            list.Question
          };

          break;
        case QAType.Number:
          QuestionNumber num = (QuestionNumber)objQuestion;

          o = new object[] { 
            num.ID,
            num.Maximum,
            num.Minimum,
            num.Obligatory,
            num.SubCategory,
            num.Question
          };

          break;
        case QAType.Object:
          QuestionObject obj = (QuestionObject)objQuestion;

          o = new object[] { 
            obj.ID,
            obj.Obligatory,
            obj.SubCategory,
            obj.Question
          };
          break;
        case QAType.Text:
          QuestionText text = (QuestionText)objQuestion;

          o = new object[] { 
            text.ID,
            text.Flags,
            text.MaxLength,
            text.MinLength,
            text.Obligatory,
            text.SubCategory,
            text.Question
          };

          break;
        case QAType.YesNo:
          QuestionYesNo yn = (QuestionYesNo)objQuestion;

          o = new object[] { 
            yn.ID,
            yn.Obligatory,
            yn.SubCategory,
            yn.Question
          };

          break;
      }

      return o;
    }

    /// <summary>
    /// Returns null for a type without a case here; the Object and YesNo arrays have four entries,
    /// DateTime, List and Number six, and Text seven because of its flag column.
    /// </summary>
    internal static string[] getFields(QAType type) {
      string[] s = null;

      switch (type) {
        case QAType.DateTime:

          s = new string[6] {
              QuestionDateTime.TABLE_FIELD_ID,
              QuestionDateTime.TABLE_FIELD_MAX,
              QuestionDateTime.TABLE_FIELD_MIN,
              QuestionDateTime.TABLE_FIELD_OBLIGATORY,
              QuestionDateTime.TABLE_FIELD_SUBCATEGORY,
              QuestionDateTime.TABLE_FIELD_QUESTION
          };

          break;
        case QAType.List:

          s = new string[6] {
              QuestionList.TABLE_FIELD_ID,
              QuestionList.TABLE_FIELD_MAXSELECT,
              QuestionList.TABLE_FIELD_MINSELECT,
              QuestionList.TABLE_FIELD_OBLIGATORY,
              QuestionList.TABLE_FIELD_SUBCATEGORY,
              QuestionList.TABLE_FIELD_QUESTION
          };

          break;
        case QAType.Number:

          s = new string[6] {
              QuestionNumber.TABLE_FIELD_ID,
              QuestionNumber.TABLE_FIELD_MAX,
              QuestionNumber.TABLE_FIELD_MIN,
              QuestionNumber.TABLE_FIELD_OBLIGATORY,
              QuestionNumber.TABLE_FIELD_SUBCATEGORY,
              QuestionNumber.TABLE_FIELD_QUESTION
          };

          break;
        case QAType.Object:

          s = new string[] {
              QuestionObject.TABLE_FIELD_ID,
              QuestionObject.TABLE_FIELD_OBLIGATORY,
              QuestionObject.TABLE_FIELD_SUBCATEGORY,
              QuestionObject.TABLE_FIELD_QUESTION
          };

          break;
        case QAType.Text:

          s = new string[7] {
              QuestionText.TABLE_FIELD_ID,
              QuestionText.TABLE_FIELD_FLAG,
              QuestionText.TABLE_FIELD_MAXLEN,
              QuestionText.TABLE_FIELD_MINLEN,
              QuestionText.TABLE_FIELD_OBLIGATORY,
              QuestionText.TABLE_FIELD_SUBCATEGORY,
              QuestionText.TABLE_FIELD_QUESTION
          };

          break;
        case QAType.YesNo:

          s = new string[4] {
              QuestionYesNo.TABLE_FIELD_ID,
              QuestionYesNo.TABLE_FIELD_OBLIGATORY,
              QuestionYesNo.TABLE_FIELD_SUBCATEGORY,
              QuestionYesNo.TABLE_FIELD_QUESTION
          };

          break;
      }

      return s;
    }
    #endregion
  }
}
