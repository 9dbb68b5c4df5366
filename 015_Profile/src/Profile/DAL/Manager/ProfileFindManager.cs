/*
 * Finds stored answers to one question that match a search text, adapting the text to the question
 * type before handing it to ProfileFindDB. List questions are searched by first resolving the text
 * to matching item IDs, YesNo questions by turning the words into stored codes and back, and other
 * types pass the text through unchanged. Results are collected in a list, so a failed connection
 * yields an empty array, not null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Profile.DAL.Data;
using WB.Library;

namespace Profile.DAL.Manager
{
  public class ProfileFindManager
  {
    string _domain;
    public ProfileFindManager(string domain)
    {
      _domain = domain;
    }

    public string Domain
    {
      get { return _domain; }
    }

    public QuestionAnswer[] Search(int qid, QAType type, string search)
    {
      int i = 0;
      QuestionAnswer[] answers = null;
      List<QuestionAnswer> lst = new List<QuestionAnswer>();

      using (ProfileConnectionManager cnn = new ProfileConnectionManager(Domain))
      {
        using (ProfileFindDB db = new ProfileFindDB(cnn))
        {
          if (cnn.Open())
          {
            if (type == QAType.List)
            {
              // The item IDs become a semicolon line such as "4;9", the same form RegisterAnswer
              // uses for stored list answers.
              int[] items = db.GetItemsFromList(qid, search);
              string line = getLineOfItems(items);
              if (line != null)
                lst.AddRange(db.GetAnswers(qid, QAType.List, line));
            }
            else
            {
              //for yesno
              if (type == QAType.YesNo)
              {
                // Only "yes", in any letter case, maps to code "1"; all other text, "no" included,
                // maps to "2".
                if (search.ToLower() == "yes")
                  search = "1";
                else
                  search = "2";

                answers = db.GetAnswers(qid, type, search);
                // Turns the codes back into words; anything other than "1" becomes "No".
                for(i=0; i<answers.Length; i++)
                {
                  if (answers[i].Answer == "1")
                    answers[i].Answer = "Yes";
                  else
                    answers[i].Answer = "No";
                }
              }
              else
              {
                answers = db.GetAnswers(qid, type, search);
              }
              lst.AddRange(answers);
            }
          }
        }
      }

      return lst.ToArray();
    }

    /// <summary>
    /// Joins IDs with semicolons, e.g. {4, 9} gives "4;9"; an empty array gives an empty line,
    /// which still runs the query, while null skips it.
    /// </summary>
    string getLineOfItems(int[] all)
    {
      if (all == null)
        return null;
      List<string> lst = new List<string>();

      for (int i = 0; i < all.Length; i++)
        lst.Add(all[i].ToString());

      return string.Join(";", lst.ToArray());
    }
  }
}
