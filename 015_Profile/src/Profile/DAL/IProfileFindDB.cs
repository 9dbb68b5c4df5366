/*
 * Declares search lookups, driven by a search string, over one question's list items and answers.
 */
using System.Data.Common;

namespace Profile.DAL
{
    public interface IProfileFindDB
    {
        int[] GetItemsFromList(int qid, string search);
        Profile.DAL.Data.QuestionAnswer[] GetAnswers(int qid, QAType type, string search);
    }
}
