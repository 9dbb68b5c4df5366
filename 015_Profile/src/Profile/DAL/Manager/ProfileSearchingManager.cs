/*
 * Keeps the list of questions registered for searching in one domain. Each method opens its
 * connection before creating ProfileSearchingDB and returns false or null when it does not open.
 * Register creates a row when IndexOf finds no match for the question ID and type, and updates the
 * existing row otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Profile.DAL.Data;
using WB.Library;

namespace Profile.DAL.Manager
{
  public class ProfileSearchingManager
  {
    string _domain;
    public ProfileSearchingManager(string domain)
    {
      _domain = domain;
    }

    public string Domain
    {
      get { return _domain; }
    }

    public bool Register(Searching srch)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        if (!cnn.Open())
          return false;

        using (ProfileSearchingDB db = new ProfileSearchingDB(cnn))
        {
          int index = db.IndexOf(srch.QuestionID, srch.Type);
          if (index == -1)
            return db.Create(srch);
          else
            return db.Update(srch);
        }
      }
    }

    /// <summary>
    /// Checks the same question-ID-and-type pair that Register looks up.
    /// </summary>
    public bool IsRegistered(int id, QAType type)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        if (!cnn.Open())
          return false;

        using (ProfileSearchingDB db = new ProfileSearchingDB(cnn))
        {
          return db.Exist(id, type);
        }
      }
    }

    public bool Remove(int index)
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        if (!cnn.Open())
          return false;

        using (ProfileSearchingDB db = new ProfileSearchingDB(cnn))
        {
          return db.Remove(index);
        }
      }
    }

    public Searching[] GetList()
    {
      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        if (!cnn.Open())
          return null;

        using (ProfileSearchingDB db = new ProfileSearchingDB(cnn))
        {
          return db.GetSearchingList();
        }
      }
    }
  }
}
