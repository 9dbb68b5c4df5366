/*
 * Manages the links between categories and questions for one domain, each call opening its own
 * connection and wrapping it in ProfileCategoryQuestionDB. A connection that does not open is
 * reported as false, -1 or null, depending on the return type. Add refuses a link that IsAdded
 * already finds, and GetQuestionRef returns a category's links sorted by descending Priority
 * through the nested comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Profile.DAL.Data;
using WB.Library;

namespace Profile.DAL.Manager
{
  public class ProfileCategoryQuestionManager
  {
    /// <summary>
    /// Orders CategoryQuestion items from high to low Priority: with x at 3 and y at 5, Compare
    /// returns 5 - 3 = 2, which places x after y, so 5 comes first.
    /// </summary>
    private class ProfileCategoryQuestionSort : System.Collections.IComparer
    {
      #region IComparer Members

      public int Compare(object x, object y)
      {
        // Array.Sort only hands this comparer elements of the CategoryQuestion array built in
        // GetQuestionRef.
        CategoryQuestion cq1 = x as CategoryQuestion;
        CategoryQuestion cq2 = y as CategoryQuestion;

        return cq2.Priority - cq1.Priority;
      }
      #endregion
    }

    string _domain;
    public ProfileCategoryQuestionManager(string domain)
    {
      _domain = domain;
    }

    public string Domain
    {
      get { return _domain; }
    }

    public bool Add(CategoryQuestion cq)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(_domain))
      {
        using (ProfileCategoryQuestionDB db = new ProfileCategoryQuestionDB(cnn))
        {
          if (!cnn.Open())
            return false;

          // A duplicate link is rejected before inserting, so false covers both a failed open and
          // an existing link.
          if (db.IsAdded(cq))
            return false;

          return db.Add(cq);
        }
      }
    }

    public bool Remove(int id)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(_domain))
      {
        using (ProfileCategoryQuestionDB db = new ProfileCategoryQuestionDB(cnn))
        {
          if (!cnn.Open())
            return false;

          return db.Remove(id);
        }
      }
    }

    public bool Clear(int catid)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(_domain))
      {
        using (ProfileCategoryQuestionDB db = new ProfileCategoryQuestionDB(cnn))
        {
          if (!cnn.Open())
            return false;

          return db.Clear(catid);
        }
      }
    }

    public int IndexOf(int catid, int qid, QAType type)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(_domain))
      {
        using (ProfileCategoryQuestionDB db = new ProfileCategoryQuestionDB(cnn))
        {
          if (!cnn.Open())
            return -1;

          return db.IndexOf(catid, qid, type);
        }
      }
    }

    public int GetCategoryID(int qid, QAType type)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(_domain))
      {
        using (ProfileCategoryQuestionDB db = new ProfileCategoryQuestionDB(cnn))
        {
          if (!cnn.Open())
            return -1;

          return db.GetCategoryID(qid, type);
        }
      }
    }

    public bool IsAdded(CategoryQuestion cq)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(_domain))
      {
        using (ProfileCategoryQuestionDB db = new ProfileCategoryQuestionDB(cnn))
        {
          if (!cnn.Open())
            return false;

          return db.IsAdded(cq);
        }
      }
    }

    public bool SetPriority(int id, int priority)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(_domain))
      {
        using (ProfileCategoryQuestionDB db = new ProfileCategoryQuestionDB(cnn))
        {
          if (!cnn.Open())
            return false;

          return db.SetPriority(id, priority);
        }
      }
    }

    public CategoryQuestion[] GetQuestionRef(int catId)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(_domain))
      {
        using (ProfileCategoryQuestionDB db = new ProfileCategoryQuestionDB(cnn))
        {
          if (!cnn.Open())
            return null;

          CategoryQuestion[] cq = db.GetQuestionRef(catId);
          // Sorts the array in place by descending Priority before it is returned.
          Array.Sort(cq, new ProfileCategoryQuestionSort());
          return cq;
        }
      }
    }

    public int Count(int catid)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(_domain))
      {
        using (ProfileCategoryQuestionDB db = new ProfileCategoryQuestionDB(cnn))
        {
          // -1 marks a failed connection, which keeps it apart from a real count of 0.
          if (!cnn.Open())
            return -1;

          return db.Count(catid);
        }
      }
    }
  }
}
