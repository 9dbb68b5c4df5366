/*
 * Stores pending account activations per domain in two tables: an account row with a generated
 * registration id, class, and free and paid credit, plus one key row per key. Persist writes these
 * rows for a user who is held back. GetUserID maps a registration id from a reply back to a user
 * id. ActivatAccount applies the stored class, credits and keys to the live account and then
 * deletes the pending rows. The constructor's id and domain are used only by GetUserID.
 */
using System;
using WB.Library;
using OBDATEC.Controller;


namespace OBDATEC.EmailValidator
{
    public  class NewUserControllerManager
    {
        private String _domain;
        private Guid _id;

        public NewUserControllerManager(String id, String domain)
        {
            // Throws if id is not in a Guid format; PluginEP calls this inside a try, so a
            // malformed subject ends handling there.
            _id = new Guid(id);
            _domain = domain;
        }
        public String GetUserID()
        {
            OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.AccountsTableAdapter acnts = new OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.AccountsTableAdapter(_domain);
      
           OBDATEC.Controller.DAL.newUserControllerDataSet.AccountsDataTable tblAcnts = acnts.GetDataById(_id);

           // Zero rows (an unknown id) and several rows both yield null instead of a user id.
           if (tblAcnts.Count != 1)
           {
               return null;
           }
           else
           {
               return tblAcnts.Rows[0][tblAcnts.useridColumn.Ordinal].ToString();
           }
        }
        public bool ActivatAccount(UserAccount newUser)
        {
            OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.AccountsTableAdapter acnts = new OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.AccountsTableAdapter(newUser.Domain);
            OBDATEC.Controller.DAL.newUserControllerDataSet.AccountsDataTable tblAcnts = acnts.GetDataByUserID(newUser.UserID);

            OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.KeysTableAdapter keys = new OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.KeysTableAdapter(newUser.Domain);
            OBDATEC.Controller.DAL.newUserControllerDataSet.KeysDataTable tblKeys = keys.GetDataByUserID(newUser.UserID);

            // Only a single pending account row is activated; zero or duplicate rows leave
            // everything untouched and return false.
            if (tblAcnts.Rows.Count == 1)
            {
                Accounting acnt = new Accounting(newUser.Domain);
                // These casts expect int and string column values; a DBNull value throws here.
                int free = (int)tblAcnts.Rows[0]["free"];
                int paied = (int)tblAcnts.Rows[0]["paied"];
                String cls = (String)tblAcnts.Rows[0]["class"];
                
                System.Collections.Generic.List<String> lstKeys = new System.Collections.Generic.List<string>();

                for (int i = 0; i < tblKeys.Rows.Count; i++)
                {
                    lstKeys.Add(tblKeys.Rows[i]["key"].ToString());
                }

                // The two SwitchUser calls differ only in amount and in the fourth flag, which
                // separates paid credit from free credit.
                bool paidSwitched = acnt.SwitchUser(newUser.UserID, cls, paied, false, true); //Paid credit must come first!!!!
                bool freeSwitched = acnt.SwitchUser(newUser.UserID, cls, free, true, true);
                bool keysAdded = acnt.AddKey(newUser.UserID, lstKeys.ToArray());
                // If any step reports failure, false is returned and the pending rows stay in
                // place; steps already applied are not undone here.
                if (!(paidSwitched && freeSwitched && keysAdded))
                    return false;

                // The pending rows are deleted only after all three steps succeed.
                acnts.DeleteUserID(newUser.UserID);
                keys.DeleteUserID(newUser.UserID);

                return true;
            }

            return false;
            
        }
        /// <summary>
        /// Returns the new registration id, or null if any insert throws; rows inserted before the
        /// failure stay in the tables.
        /// </summary>
        public Guid? Persist(UserAccount usr, ConfigData Config)
        {
            try
            {
                Guid id = Guid.NewGuid();
                OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.AccountsTableAdapter acnt = new OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.AccountsTableAdapter(usr.Domain);
                acnt.Insert(usr.UserID, id, Config.Class, Config.CreditFree, Config.CreditPaied);

                OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.KeysTableAdapter keys = new OBDATEC.Controller.DAL.newUserControllerDataSetTableAdapters.KeysTableAdapter(usr.Domain);

                // A null key list inserts no key rows.
                for (int i = 0; Config.Keys != null && i < Config.Keys.Length; i++)
                    keys.Insert(usr.UserID, Config.Keys[i]);

                return id;
            }
            catch { }

            return null;
        }
    }
}
