using System.Data.Common;
using WB.Library.DataBase.SqlClient;

namespace Profile.DAL
{
    public interface IProfileFindDB
    {
        int[] GetItemsFromList(int qid, string search);
        Profile.DAL.Data.QuestionAnswer[] GetAnswers(int qid, QAType type, string search);
    }
}
