using System;
using Profile.DAL.Data;

namespace Profile.DAL
{
    /// <summary>
    /// Interface of the web profile answers database 
    /// </summary>
    public interface IProfileAnswerDB
    {
        /// <summary>
        /// An answer is located either by its own record index or by user, question id and question
        /// type together; the two-key lookups and IndexOf use that triple.
        /// </summary>
        bool Create(QuestionAnswer ans);

        bool Exist(int index);
        bool Exist(string user, int qid, QAType type);

        int IndexOf(string user, int qid, QAType type);

        bool Remove(int index);

        bool Update(QuestionAnswer ans);

        QuestionAnswer Read(int index);
        QuestionAnswer Read(string user, int qid, QAType type);
        /// <summary>
        /// Retreives answers record given forming a query by QA.QuestionType = (type[i]) AND 
        ///       ((CAST(QA.QuestionID as varchar)+':'+CAST(QuestionType as varchar)) like '(qid[i]):(type[i])' )
        /// </summary>
        /// <param name="user">User identifier</param>
        /// <param name="qids">Array of Question IDs</param>
        /// <param name="types">Type of the questions: QAType must have been constructed prior</param>
        QuestionAnswer[] GetAnswers(string user, int[] qids, QAType[] types);
        /// <summary>
        /// Retreives all user answers
        /// </summary>
        UserAnswer[] GetAnswersList();
    }

}
