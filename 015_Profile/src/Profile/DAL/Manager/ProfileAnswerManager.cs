/*
 * Stores users' profile answers for one domain, merging multi-item list answers before saving and
 * keeping uploaded object data as files on disk. Each data method opens its own connection through
 * ProfileConnectionManager, wraps it in ProfileAnswerDB and gives up with false, -1, null or no
 * action when the connection does not open. RegisterAnswer works in two passes: it first folds the
 * list answers for a question into one entry, then looks up each entry's stored row with IndexOf
 * and either updates it or creates it. For object answers, the Data bytes go to a Guid-named file
 * under the domain's Profile\Objects folder and only the Guid is kept on the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Profile.DAL.Data;
using WB.Library;
using System.IO;

namespace Profile.DAL.Manager
{
  public class ProfileAnswerManager
  {
    /// <summary>
    /// Domain name handed to every connection this manager opens.
    /// </summary>
    string _domain;
    public ProfileAnswerManager(string domain)
    {
      _domain = domain;
    }

    public string Domain
    {
      get { return _domain; }
    }

    /// <summary>
    /// Linear search of the merge buffer for an entry with the same question ID and type; UserID is
    /// not part of the match. Returns -1 when there is none.
    /// </summary>
    int getIndexOfObjectByQID(List<QuestionAnswer> lst, int qid, QAType type)
    {
      for (int i = 0; i < lst.Count; i++)
      {
        if (lst[i].QuestionID == qid && lst[i].Type == type)
          return i;
      }

      return -1;
    }

    /// <summary>
    /// Non-list answers pass through unchanged; list answers for one question are collapsed into a
    /// single entry whose Answer holds the chosen item IDs joined by semicolons.
    /// </summary>
    public void RegisterAnswer(QuestionAnswer[] answers)
    {
      int cnt = 0;

      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileAnswerDB db = new ProfileAnswerDB(cnn))
        {
          // If the connection does not open, nothing in the batch is written.
          if (!cnn.Open()) return;

          int i = 0;
          List<QuestionAnswer> lst = new List<QuestionAnswer>();
          //check for lists
          for (i = 0; i < answers.Length; i++)
          {
            if (answers[i].Type != QAType.List)
            {
              lst.Add(answers[i]);
            }
            else
            {
              // Checks whether an earlier list entry for this question is already in the buffer.
              int index = getIndexOfObjectByQID(lst, answers[i].QuestionID, answers[i].Type);
              if (index == -1)
              {
                // An entry with ItemID -1 is handled by its Answer text instead of an item ID.
                if (answers[i].ItemID == -1 )
                {
                  // Answer "-1" drops the entry without touching the store.
                  if (answers[i].Type == QAType.List && answers[i].Answer == "-1")
                    continue;
                  if (answers[i].Type == QAType.List && answers[i].Answer == "")
                  {
                    // Answer "" deletes the stored row for this user, question and type if there
                    // is one, and the entry itself is not saved.
                    int c = db.IndexOf(answers[i].UserID, answers[i].QuestionID, answers[i].Type);
                    if (c != -1)
                    {
                      db.Remove(c);
                      continue;
                    }
                    else
                    {
                      continue;
                    }
                  }
                }
                else
                {
                  // An entry with an item has its Answer replaced by the item ID as text, e.g.
                  // ItemID 7 gives "7".
                  answers[i].Answer = "";

                  if (answers[i].ItemID != -1)
                    answers[i].Answer = answers[i].ItemID.ToString();
                }
                  
                lst.Add(answers[i]);
              }
              else
              {
                // Later items for the same question are appended, so items 7 then 12 give "7;12";
                // a first entry kept with ItemID -1 keeps its own Answer text and gets the IDs
                // appended after it.
                lst[index].Answer = lst[index].Answer + ";" + answers[i].ItemID.ToString();
              }
            }
          }
          // From here on only the merged entries are saved.
          answers = lst.ToArray();

          for (i = 0; i < answers.Length; i++)
          {
            QuestionAnswer answer = answers[i];
            // Uses this manager's IndexOf, which opens a second connection of its own; -1 means no
            // stored row, so the entry is created.
            int index = IndexOf(answer.UserID, answer.QuestionID, answer.Type);
            if (index != -1)
            {
              //update
              if (answer.Type == QAType.Object)
              {
                // On update the stored file name is kept and the new data is written over its file.
                answer.Filename = db.GetFilename(index);
                if (answer.Filename == Guid.Empty)
                  answer.Filename = Guid.NewGuid();
                // CreateDirectory returns without error when the folder already exists, so the
                // write below has a folder to go to.
                string path = DomainUtility.GetDomainPath(Domain) + "\\Profile\\Objects";
                Directory.CreateDirectory(path);
                File.WriteAllBytes(path + "\\" + answer.Filename.ToString(), answer.Data);
              }
              // The row index found above becomes the ID that Update targets.
              answer.ID = index;
              if (db.Update(answer))
                cnt++;
            }
            else
            {
              //create
              if (answer.Type == QAType.Object)
              {
                // Each new object answer gets a fresh Guid file name, and the answer carries that
                // Guid rather than the full path.
                answer.Filename = Guid.NewGuid();
                //save file
                string path = DomainUtility.GetDomainPath(Domain) + "\\Profile\\Objects";

                if (!Directory.Exists(path))
                  Directory.CreateDirectory(path);

                if (Directory.Exists(path))
                {
                  File.WriteAllBytes(path + "\\" + answer.Filename.ToString(), answer.Data);
                }
              }
              if (db.Create(answer))
                cnt++;
            }
          }
        }
      }
    }

    /// <summary>
    /// A failed connection reads as "not found" here and in the lookups below.
    /// </summary>
    public bool Exist(int index)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileAnswerDB db = new ProfileAnswerDB(cnn))
        {
          if (!cnn.Open()) return false;
          return db.Exist(index);
        }
      }
    }

    public bool Exist(string user, int qid, QAType type)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileAnswerDB db = new ProfileAnswerDB(cnn))
        {
          if (!cnn.Open()) return false;
          return db.Exist(user, qid, type);
        }
      }
    }

    public int IndexOf(string user, int qid, QAType type)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileAnswerDB db = new ProfileAnswerDB(cnn))
        {
          if (!cnn.Open()) return -1;
          return db.IndexOf(user, qid, type);
        }
      }
    }

    public bool Remove(int index)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileAnswerDB db = new ProfileAnswerDB(cnn))
        {
          if (!cnn.Open()) return false;
          return db.Remove(index);
        }
      }
    }

    public QuestionAnswer Read(int index)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileAnswerDB db = new ProfileAnswerDB(cnn))
        {
          // Null here means the connection did not open; otherwise the result is whatever db.Read
          // returns.
          if (!cnn.Open()) return null;
          return db.Read(index);
        }
      }
    }

    public QuestionAnswer Read(string user, int qid, QAType type)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileAnswerDB db = new ProfileAnswerDB(cnn))
        {
          if (!cnn.Open()) return null;
          return db.Read(user, qid, type);
        }
      }
    }

    public QuestionAnswer[] GetAnswers(string user, int[] qids, QAType[] types)
    {
      // qids and types are parallel arrays, qids[k] paired with types[k]; null, empty or unequal
      // arrays return null before any connection is made.
      if (qids == null ||
        types == null ||
        qids.Length == 0 ||
        types.Length == 0 ||
        qids.Length != types.Length
      )
        return null;

      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileAnswerDB db = new ProfileAnswerDB(cnn))
        {
          if (!cnn.Open()) return null;
          return db.GetAnswers(user, qids, types);
        }
      }
    }

    public UserAnswer[] GetAnswersList()
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileAnswerDB db = new ProfileAnswerDB(cnn))
        {
          if (!cnn.Open()) return null;
          return db.GetAnswersList();
        }
      }
    }
  }
}
