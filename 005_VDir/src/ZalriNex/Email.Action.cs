using System;
using System.Collections.Generic;
using WB.Library.Web;

namespace ZalriNex
{
    /// <summary>
    /// Reads a mailbox list form action from the names of the posted parameters.
    /// </summary>
    public class CMailAction
    {
        private WebParam _par;
        public CMailAction(WebParam par)
        {
            _par = par;
        }

        public bool isActionExist()
        {
            string[] names = _par.GetParamNames();
            foreach (string name in names)
            {
                if (name.StartsWith("btn"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the raw markas value, unvalidated.
        /// </summary>
        public string GetMark()
        {
            return _par["markas"];
        }


        /// <summary>
        /// Checkbox names carry the mail id after the "email_" prefix: "email_42" gives "42".
        /// </summary>
        public string[] GetSelectedMails()
        {
            string[] names = _par.GetParamNames();
            List<string> ids = new List<string>();
            for(int i=0; i<names.Length; i++)
            {
                
                if(names[i].StartsWith("email_"))
                {
                    ids.Add(names[i].Substring(6));
                }
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Only the first "btn" name found in GetParamNames order counts: "btnDelete" gives
        /// "Delete". With none, the result is "".
        /// </summary>
        public string GetAction()
        {
            string[] names = _par.GetParamNames();
            string action = "";
            for (int i = 0; i < names.Length; i++)
            {
                
                if (names[i].StartsWith("btn"))
                {
                    action = names[i].Substring(3);
                    break;
                }
            }
            return action;
        }

        public string GetMoveToFolder()
        {
            string folderName = _par["destBox"];
            // The placeholder option text means no folder was chosen.
            if(folderName == "Move to folder...")
                return "";
            return folderName;
        }
    }
}
