using Profile.DAL.Data;

namespace Profile.DAL
{
    /// <summary>
    /// Interface of the profile questions database
    /// </summary>
    public interface IProfileQuestionDB
    {
        /// <summary>
        /// Each question type has its own Create and Update overload, one per QAType member.
        /// </summary>
        bool Create(QuestionDateTime ques);
        bool Create(QuestionList ques);
        bool Create(QuestionNumber ques);
        bool Create(QuestionObject ques);
        bool Create(QuestionText ques);
        bool Create(QuestionYesNo ques);

        /// <summary>
        /// Returns object because the concrete class depends on type, so callers cast to the
        /// matching Question class. The view treats a null result as a deleted question and skips
        /// its row.
        /// </summary>
        object GetQuestion(QAType type, int id);
        object[] GetQuestion(QAType type);

        bool Delete(QAType type, int id);

        bool Update(QuestionDateTime ques);
        bool Update(QuestionList ques);
        bool Update(QuestionNumber ques);
        bool Update(QuestionObject ques);
        bool Update(QuestionText ques);
        bool Update(QuestionYesNo ques);

        /// <summary>
        /// List items belong to a list question through its list id.
        /// </summary>
        bool CreateItem(QuestionListItem item);
        /// <summary>
        /// Removes an item from the list
        /// </summary>
        /// <param name="itemid">Item identifier</param>
        /// <returns>true if successfull</returns>
        bool DeleteItem(int itemid);
        /// <summary>
        /// Removes every item of one list at once, unlike DeleteItem, which removes one item by its
        /// own id.
        /// </summary>
        bool DeleteItemAll(int listid);
        bool UpdateItem(QuestionListItem item);
        /// <summary>
        /// Move an item from the list
        /// </summary>
        /// <param name="itemid">Item identifier</param>
        /// <param name="newPriority">New position in the database</param>
        /// <returns>if successfull returns true</returns>
        bool UpdateItemPriority(int itemid, int newPriority);
        /// <summary>
        /// Retreives an item from the list
        /// </summary>
        /// <param name="itemid">Unique identifier</param>
        /// <returns>Item for the list</returns>
        QuestionListItem GetItem(int itemid);
        /// <summary>
        /// Retreives all items of a list
        /// </summary>
        /// <param name="listid">Unique identifier of the list</param>
        /// <returns>a record of items</returns>
        QuestionListItem[] GetItemsOf(int listid);

    }
}
