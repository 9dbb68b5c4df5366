/*
 * Data-access class for user colors. Like the other DB classes, it binds to the shared connection
 * of the ConnectionManager it receives and keeps no state of its own.
 */
using System;
using IMServer.Data;

namespace IMServer.DB.DAL.DB
{
    class UserColorDB : WB.Library.Data.OleDbDomainBase
    {
        public UserColorDB(ConnectionManager mngr)
            : base(mngr.Manager)
        {
        }

        public bool Add(UserColor uc)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Remove(string userid)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Update(UserColor uc)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetColor(string userid)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
