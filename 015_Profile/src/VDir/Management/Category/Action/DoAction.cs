/*
 * Handles a single management command for categories and their question links, then redirects the
 * browser. ProcessBegin authenticates the user and answers anyone without the master key with a
 * 403. It then requires a cmd parameter, works out the success URL, runs the command, and
 * redirects only while HasError is false. Each command handler checks its own parameters and calls
 * ProfileCategoryManager or ProfileCategoryQuestionManager once, reporting failure through
 * ProfileError.RedirectErrorTo with a command-specific code.
 */
using System;
using System.Collections.Generic;
using WB.Library.Web;

namespace VDir.Management.Category.Action
{
    public class DoAction : WebApplication
    {
        /// <summary>
        /// Request parameters read by every handler; set in ProcessBegin before execCommand runs.
        /// </summary>
        private WebParam _par;
        /// <summary>
        /// Success redirect target: filled by getRedirect, then overwritten by the removecq and
        /// setcqp branches.
        /// </summary>
        private string _url;

        public override void ProcessBegin()
        {
            if (!WebResponse.Authenticate())
                return;

            if (!new global::WB.Library.Accounting(Domain).HasMasterKey(UserID))
            {
                WebResponse.SendError403();
                return;
            }

            _par = new WebParam(WebRequest);
            // A missing or invalid cmd sends ERR1 to the question list page rather than to the
            // category list.
            if (!_par.IsValid("cmd"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/question/list", "ERR1");
                return;
            }
            // The URL is computed before the command runs so that the two question-link commands
            // can replace it inside execCommand.
            _url = getRedirect(_par["cmd"]);
            execCommand(_par["cmd"]);
            if (!HasError)
                this.WebResponse.Redirect(_url);
        }

        /// <summary>
        /// Matches cmd case-insensitively. "more" and "add" both create a category and differ only
        /// in getRedirect's target. An unrecognised cmd runs nothing and still redirects to the
        /// list.
        /// </summary>
        private void execCommand(string cmd)
        {
            switch (cmd.ToLower())
            {
                case "more":
                case "add": createCategory(); break;
                case "remove": deleteCategory(); break;
                case "update": updateCategory(); break;
                case "clear": clearCategory(); break;
                case "setpriority": updatePriorityCategory(); break;
                // The cid parameter only builds this return URL: removeCQ and setCQpriority
                // require it but pass only id to the manager.
                case "removecq": removeCQ(); _url = "/" + this.WebRequest.VDir + "/management/category/question/list?id=" + _par["cid"]; break;
                case "setcqp": setCQpriority(); _url = "/" + this.WebRequest.VDir + "/management/category/question/list?id=" + _par["cid"]; break;
            }
        }

        private void createCategory()
        {
            // name must pass IsValid, while the other fields need only Exist, so they may be
            // present yet fail IsValid. priority is parsed only when IsValid accepts it and is
            // otherwise stored as 0.
            if (!_par.IsValid("name") || !_par.Exist("access") || !_par.Exist("noaccess") || !_par.Exist("sysop") || !_par.Exist("desc") || !_par.Exist("priority"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR1");
                return;
            }

            Profile.DAL.Manager.ProfileCategoryManager man = new Profile.DAL.Manager.ProfileCategoryManager(Domain);
            Profile.DAL.Data.Category cat = new Profile.DAL.Data.Category(_par["name"]);
            cat.AccessKey = _par["access"];
            cat.DeniedKey = _par["noaccess"];
            cat.SysopKey = _par["sysop"];
            cat.Description = _par["desc"];

            cat.Priority = _par.IsValid("priority") ? _par.GetInt("priority") : 0;

            if (!man.Create(cat))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR7");
            }
        }

        private void updateCategory()
        {
            // Same parameter rules as createCategory plus a valid id, which is copied into cat.ID
            // before Update.
            if (!_par.IsValid("id") || !_par.IsValid("name") || !_par.Exist("access") || !_par.Exist("noaccess") || !_par.Exist("sysop") || !_par.Exist("desc") || !_par.Exist("priority"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR1");
                return;
            }
            Profile.DAL.Manager.ProfileCategoryManager man = new Profile.DAL.Manager.ProfileCategoryManager(Domain);
            Profile.DAL.Data.Category cat = new Profile.DAL.Data.Category(_par["name"]);
            cat.ID = _par.GetInt("id");
            cat.AccessKey = _par["access"];
            cat.DeniedKey = _par["noaccess"];
            cat.SysopKey = _par["sysop"];
            cat.Description = _par["desc"];
            cat.Priority = _par.IsValid("priority") ? _par.GetInt("priority") : 0;

            if (!man.Update(cat))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR9");
            }


        }

        private void updatePriorityCategory()
        {
            if (!_par.IsValid("id") || !_par.IsValid("priority"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR1");
                return;
            }
            Profile.DAL.Manager.ProfileCategoryManager man = new Profile.DAL.Manager.ProfileCategoryManager(Domain);
            if (!man.SetPriority(_par.GetInt("id"), _par.GetInt("priority")))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR9");
            }
        }

        private void deleteCategory()
        {
            if (!_par.IsValid("id"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR1");
                return;
            }

            Profile.DAL.Manager.ProfileCategoryManager man = new Profile.DAL.Manager.ProfileCategoryManager(Domain);
            if (!man.Remove(_par.GetInt("id")))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR8");
            }
        }

        /// <summary>
        /// Calls ProfileCategoryQuestionManager.Clear with the category id rather than the category
        /// manager. Its failure code ERR8 is shared with deleteCategory.
        /// </summary>
        private void clearCategory()
        {
            if (!_par.IsValid("id"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR1");
                return;
            }

            Profile.DAL.Manager.ProfileCategoryQuestionManager man = new Profile.DAL.Manager.ProfileCategoryQuestionManager(Domain);
            if (!man.Clear(_par.GetInt("id")))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR8");
            }
        }

        private void removeCQ()
        {
            if (!_par.IsValid("id") || !_par.IsValid("cid"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR1");
                return;
            }
            
            Profile.DAL.Manager.ProfileCategoryQuestionManager man = new Profile.DAL.Manager.ProfileCategoryQuestionManager(Domain);
            if (!man.Remove(_par.GetInt("id")))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR11");
            }
        }

        private void setCQpriority()
        {
            if (!_par.IsValid("id") || !_par.IsValid("cid") || !_par.IsValid("priority"))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR1");
                return;
            }

            Profile.DAL.Manager.ProfileCategoryQuestionManager man = new Profile.DAL.Manager.ProfileCategoryQuestionManager(Domain);
            if (!man.SetPriority(_par.GetInt("id"), _par.GetInt("priority")))
            {
                Profile.ProfileError.RedirectErrorTo(this, "/management/category/list", "ERR12");
            }
        }

        /// <summary>
        /// Builds the success URL under the request's virtual directory. Example: VDir "x" with cmd
        /// "More" gives "/x/management/category/add"; any other cmd gives
        /// "/x/management/category/list".
        /// </summary>
        private string getRedirect(string cmd)
        {
            string url = "/" + this.WebRequest.VDir + "/management/category/{0}";
            if (cmd.ToLower() == "more")
            {
                url = string.Format(url, "add");
            }
            else
            {
                url = string.Format(url, "list");
            }
            return url;
        }
    }
}
