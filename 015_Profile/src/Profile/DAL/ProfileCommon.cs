/*
 * Names the profile database file and wraps the domain connection base so the connection manager
 * it builds for that file can be handed to data classes such as ProfileSearchingDB.
 */
using System.Data.OleDb;
using WB.Library.Data;

namespace Profile.DAL {
  internal class ProfileCommon {
    #region Fields
    public const string DBName = "profile.mdb";
    #endregion
  }

  internal class ProfileConnectionManager : OleDbDomainBase {
    private string _domain;

    private OleDbConnectionManager ccnn;
    public OleDbConnectionManager Manager {
      get { return ccnn;  }
    }

    public ProfileConnectionManager(string domain) : base(ProfileCommon.DBName, domain) {
      this._domain = domain;
      this.ccnn = new OleDbConnectionManager(_domain, null, ProfileCommon.DBName);
      this.SetConnectionManager(ccnn);
    }
		/// <summary>
		/// Copies the transaction the base opened onto Manager; the parameterless Open does not.
		/// </summary>
		public bool Open(bool multiTable) {
      bool r = base.Open(multiTable);
			ccnn.Transaction = base.Transaction;
			return r;
		}
    public void Close(bool submitChages) {base.Close(submitChages); }
    public new bool Open() { return base.Open(); }
    public new void Close() { base.Close(); }
  }
}
