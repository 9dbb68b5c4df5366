/*
 * Serves the editor for starting a new thread and accepts its submission; the user must be
 * authenticated. On the first request it checks forumid and the CreateNewThread right, turns away
 * frozen forums unless the user is a sysop, and writes the resolved template with forum and
 * category names, the current date and time, and a tick value. On postback it checks the required
 * fields, checks the right again for the posted forum, creates the thread and redirects to that
 * forum's thread list. Any failure redirects with an error code.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Forum;
using Forum.Data;
using Forum.Manager;
using Forum.Security; 

using WB.Library.Web;
using WB.Utility;

namespace VDir.Thread.Write
{
public class Editor : WebApplication
{
    private TextVariables @var;
    private PageTemplate dnf;
    private WebParam par;

    private void SendError(string errmsg)
    {
        // Translates the error code and redirects to the root of the virtual directory; callers
        // test WebResponse.Ended afterwards.
        string error="?errmsg="+CForumError.GetError(this, errmsg) ;
        this.WebResponse.Redirect("/" + this.WebRequest.VDir + error, true);
    }

    
    public Editor()
    {
    }

    public override void ProcessBegin()
    {
        // If authentication does not succeed, nothing else runs.
        if (!WebResponse.Authenticate())
            return;
         
        this.@var = new TextVariables();
        this.dnf = new PageTemplate("forum\\editor\\thread.htm", @var, this);        
        this.par = new WebParam(this.WebRequest);

        if (!this.WebRequest.IsPostBack)
        {
            int forumid;

            if (!par.IsValid("forumid") || !HelperUtility.IsNumber(par["forumid"]))
            {
                SendError("ERR1000");
                return;
            }

            forumid = int.Parse(par["forumid"]);

            // CheckSecurity may already have answered the request, and the Ended test stops the
            // page in that case.
            this.CheckSecurity(forumid);
            if (WebResponse.Ended) return;

            CForumManager fm = new CForumManager(this.Domain, -1, -1);
            CForum frm       = fm.GetForum(forumid);

            // This matches the list page, where only a sysop may start a thread in a frozen forum.
            if (frm.IsFreezed && !CForumCommon.IsSysop(this.UserID, this.Domain))
            {
                SendError("ERR68");
                return;
            }

            @var["FORUM_ID"] = forumid;

            if (frm != null) 
            {        
                @var["FORUM_NAME"] = frm.Name;
                @var["FORUM_MODERATORS"] = new CForumPermissionManager(this.Domain).Read(frm.PermissionID).Moderator;
            } 
            else 
            {            
                @var["FORUM_NAME"] = "";
                @var["FORUM_MODERATORS"] = "";
            }

            // Any failure while resolving the category, including a null frm, leaves both category
            // variables empty.
            try 
            {
                @var["CATEGORY_NAME"] = new CCategoryManager(this.Domain).GetCategory(frm.CategoryID).Name;
                @var["CATEGORY_ID"] = frm.CategoryID;
            } 
            catch 
            {
                @var["CATEGORY_NAME"] = "";
                @var["CATEGORY_ID"] = "";
            }

            DateTime now = DateTime.Now;            
            @var["THREAD_DATE"] = now.ToLongDateString();
            @var["THREAD_TIME"] = now.ToShortTimeString();
            // Records the moment the editor opened; the postback requires a threadtick parameter,
            // which is passed to Create.
            @var["THREAD_TICK"] = now.Ticks;
            @var["EDITOR_TEXT"] = "";
            @var["EDITOR_SUBJECT"] = "";

            this.WebResponse.Write(dnf.ResolvePage());
        } 
        else 
        {            
            // All four fields must be present, and forumid and catid must be numeric, or the
            // request ends with ERR1000.
            if (   this.par.IsValid("forumid") 
                && this.par.IsValid("catid") 
                && this.par.IsValid("subject")
                && this.par.IsValid("threadtick")
                && HelperUtility.IsNumber(par["forumid"])
                && HelperUtility.IsNumber(par["catid"]))
                
            {
                int forumid;
                int catid;
                long threadtick;
                string subject;
                string text;                

                forumid     = this.par.GetInt("forumid");
                catid       = this.par.GetInt("catid");
                threadtick  = this.par.GetLong("threadtick");
                subject     = this.par["subject"];
                text        = this.par["richeditor:text"];
				
               
                // The right is checked again because the posted forumid comes from the form and is
                // independent of the one checked when the editor opened.
                this.CheckSecurity(forumid);
                if (WebResponse.Ended) return;

                CThreadManager tm = new CThreadManager(this.Domain, forumid);
                string backURL;

                // For example, forum 7 returns the user to /{VDir}/thread/list?forumid=7.
                backURL = "/" + this.WebRequest.VDir + 
		                        "/thread/list?forumid=" + forumid;

                // A missing editor text is stored as an empty body.
                if (!tm.Create(-1, this.UserID, subject, (text == null) ? "" : text, threadtick))
                    this.SendError("ERR23");                                    
                else
                    this.WebResponse.Redirect(backURL);
            }
            else
			{
                SendError("ERR1000");							
			}
        }
    }

    private void CheckSecurity(int forumid)
    {
        // Skips the permission test if the response has already ended; otherwise a user without
        // CreateNewThread is sent the no-access response.
        CForumUserPermission perm = new CForumUserPermission(this, forumid, false);

        if (!WebResponse.Ended && !perm.CheckPermission(ForumPermission.CreateNewThread))
            perm.SendNoAccess();
    }
}
}
