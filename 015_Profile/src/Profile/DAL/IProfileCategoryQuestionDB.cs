using System.Collections.Generic;
using System.Data.Common;
using Profile.DAL.Data;

namespace Profile.DAL
{
    /// <summary>
    /// Links questions to categories. A question is named by its id and its QAType together,
    /// because ids alone are not distinct across types.
    /// </summary>
    public interface IProfileCategoryQuestionDB
    {
        bool Add(CategoryQuestion cq);
        bool Remove(int id);
        bool Clear(int catid);

        /// <summary>
        /// Returns the link record's id, which Remove and SetPriority take.
        /// </summary>
        int IndexOf(int catid, int qid, QAType type);

        bool IsAdded(CategoryQuestion cq);
        bool SetPriority(int id, int priority);
        /// <summary>
        /// It gets all questions that are assigned to a category
        /// </summary>
        /// <param name="catId">Category identifier</param>
        /// <returns>List of questions</returns>
        CategoryQuestion[] GetQuestionRef(int catId);

        int Count(int catid);
        /// <summary>
        /// Retreives a category given a question's id and type, it ensures that there is no duplication of the questions
        /// </summary>
        /// <param name="qid">Question id</param>
        /// <param name="type">Question type</param>
        int GetCategoryID(int qid, QAType type);
    }
}
