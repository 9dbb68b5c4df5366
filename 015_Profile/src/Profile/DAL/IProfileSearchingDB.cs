
/*
 * Declares how Searching records are listed, looked up by question id and type, read as text by
 * id, created, updated and removed.
 */
namespace Profile.DAL
{
    public interface IProfileSearchingDB
    {
        Profile.DAL.Data.Searching[] GetSearchingList();
        bool Exist(int qid, QAType type);
        int IndexOf(int qid, QAType type);
        string GetText(int id);
        bool Create(Profile.DAL.Data.Searching srch);
        bool Update(Profile.DAL.Data.Searching srch);
        bool Remove(int id);
    }
}
