/*
 * Renders one forum's thread list from a page template. ProcessBegin checks the forumid parameter
 * and the reader's rights, then loads the forum and its threads. It fills the template variables
 * for forum, category, paging links and the page selector, and registers the THREAD_LIST variable.
 * Process is then called repeatedly: each Continue state fills the row variables for the next
 * thread of the current page, including its last post, until the page runs out and the table is
 * ended. Failures redirect to the virtual directory root with an error message in the query
 * string.
 */
namespace VDir.Thread.List
{
    using System;
    using System.Diagnostics;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Text;
    

    using Forum;
    using Forum.Security;
    using Forum.Data;
    using Forum.Manager;

    using WB.Library.Web;
    using WB.Utility;

public class List : WebApplication
{
    private TextVariables    @var;
    private PageTemplate    dnf;
    private WebParam        par;    

    /// <summary>
    /// Holds every thread of the forum, while pageItems holds only the slice for the requested
    /// page, which Process indexes by the template's ContinueCount.
    /// </summary>
    private CThread[]        threads;
	private object[]        pageItems;

    private PagingData        pd;
    
    private CForumSecurity  security;    
    private CMessageManager  mm;
    private CForum            frm;
    /// <summary>
    /// Computed once in ProcessBegin and copied into every row as FORUM_IS_MODERATOR.
    /// </summary>
    private bool            moderator;

    private void SendError(string errmsg)
    {
        // Translates the error code through CForumError and redirects to the root of the virtual
        // directory; callers test WebResponse.Ended afterwards so that no further work runs.
        string error="?errmsg="+CForumError.GetError(this, errmsg) ;
        this.WebResponse.Redirect("/" + this.WebRequest.VDir + error, true);
    }
    

    public List()
    {
    }
 
    public override void ProcessBegin()
    {			
		// Variable template and init
		this.@var         = new TextVariables();
		@var.AutoEncodeDecode = true;
		this.dnf        = new PageTemplate("forum\\thread\\list.htm", this.@var, this);				
		this.par        = new WebParam(WebRequest);

		// The forumid parameter must be present and numeric; otherwise the request stops here,
		// before any security object is built.
		if (!par.IsValid("forumid") || !HelperUtility.IsNumber(par["forumid"]))			
		{
			SendError("ERR1000");
			return;
		}

		int forumid = int.Parse(par["forumid"]);

       	security = new CForumSecurity(UserID, Domain);	

		// The checks are chained with else-if, so at most one redirect is issued and the first
		// failure wins: an unreadable forum gives ERR21, and missing access or view rights give
		// ERR22.
		if (!security.Read(forumid))
            SendError("ERR21");

		else if (!security.CheckPermission(ForumPermission.HaveForumAccess))
			SendError("ERR22");

		else if (!security.CheckPermission(ForumPermission.ViewForum))				
			SendError("ERR22");
		if (WebResponse.Ended) return;


		this.moderator =  security.CheckPermission(ForumPermission.Moderator);

		// Create data 
		CThreadManager tm   = new CThreadManager(Domain, forumid);
        threads             = tm.GetThreads();
	    
		frm = new CForumManager(Domain, -1, -1).GetForum(forumid);                

        // Booleans reach the template as the lowercase strings "true" and "false".
        @var["FORUM_FREEZED"] = frm.IsFreezed.ToString().ToLower();
        @var["FORUM_STICKY"]  = frm.IsSticky.ToString().ToLower();
        // A user may start a thread only with the CreateNewThread right, and in a frozen forum
        // only if they are also a sysop.
        @var["CAN_NEWTHREAD"] = (!frm.IsFreezed || CForumCommon.IsSysop(this.UserID, Domain)) && 
                                security.CheckPermission(ForumPermission.CreateNewThread);
					
		// Set variables 
		this.SetForumsAndCatsVars(forumid);

        int pagesize   = this.getRequestPageSize();

		
		// -1 means no usable pagesize parameter, so all threads go on one page; for example, 23
		// threads and no pagesize give one page of 23.
		if (pagesize == -1) 
			pagesize = threads.Length;

		this.pd        = new PagingData(threads, pagesize);
		// This must run after pd is built, because getRequestPage checks the requested page
		// against pd.PageCount.
		int page       = this.getRequestPage();
		this.pageItems = pd.GetPage(page);
		
        // pagina data
		this.SetPagingVars(page, pagesize, forumid);
		SetPagesInCombo(pd, page);

		// Created here and used by Process to look up the last post of each row's thread.
		this.mm = new CMessageManager(Domain);
    
        // eventual error message
		if (par.IsValid("errmsg"))
			@var["FORUM_LIST_ERROR"] = par["errmsg"];
        else
			@var["FORUM_LIST_ERROR"] = "";
		
		@var.Register("THREAD_LIST");
	}
 
    private void SetPagingVars(int 
		currentPage, int pageSize, int forumid)
	{        
        this.@var["THREAD_PAGE_CURRENT"] = currentPage;				
        this.@var["THREAD_PAGE_NEXT"]    = pd.HasNext;
        this.@var["THREAD_PAGE_PREVIOUS"] = pd.HasPrevious;        

		// Both links are always built; the THREAD_PAGE_NEXT and THREAD_PAGE_PREVIOUS flags tell
		// the template whether they apply. For forum 5, page 2 and page size 10, the links point
		// to page=3 and page=1; on page 0 the previous link carries page=-1, which getRequestPage
		// maps back to 0.
		const string linkHrefTemplate = "/" + "{0}" + 
			"/thread/list?forumid={1}&page={2}&pagesize={3}";

		string hrefNext     = string.Format(linkHrefTemplate,
			this.WebRequest.VDir, 
			forumid,
			currentPage+1,
			pageSize
			);

		string hrefPrevious = string.Format(linkHrefTemplate, 
			this.WebRequest.VDir, 			
			forumid,
			currentPage-1,
			pageSize
			);

		this.@var["THREAD_PAGE_NEXT_URL"]     = hrefNext;		
		this.@var["THREAD_PAGE_PREVIOUS_URL"] = hrefPrevious;		
	}

	private int getRequestPageSize()
	{
        int pageSize = -1;

		if (this.par.IsValid("pagesize"))
		{
			string strPageSize  = this.par["pagesize"];

			if (HelperUtility.IsNumber(strPageSize))
			{
				pageSize = int.Parse(strPageSize);
			}
		}
        
		// Publishes the requested value as is, -1 included, before ProcessBegin replaces -1 with
		// the thread count.
		@var["THREAD_PAGE_SIZE"] = pageSize;

		return pageSize;
	}

	/// <summary>
	/// Returns a zero-based page number. A missing or non-numeric value, a negative value, or one
	/// at or beyond PageCount falls back to 0; for example, page=3 with 3 pages gives 0.
	/// </summary>
	private int getRequestPage()
	{
        int currentPage;
		
		if (!this.par.IsValid("page"))        
			currentPage = 0;        		
		
        else
		{
			string strPage  = this.par["page"];

			if (HelperUtility.IsNumber(strPage))
				currentPage = int.Parse(strPage);
            
			else 
				currentPage = 0;

			if (currentPage >= pd.PageCount || currentPage < 0)
				currentPage = 0;        
			
		}

		return currentPage;
	}

    /// <summary>
    /// Depends on frm being loaded first. The category lookup sits in a try block, so any failure
    /// there, including a null frm, leaves both category variables empty.
    /// </summary>
    private void SetForumsAndCatsVars(int forumid)
	{
        @var["FORUM_ID"] = forumid;

        if (frm != null) 
        {        
            @var["FORUM_NAME"]       = frm.Name;
            @var["FORUM_MODERATORS"] = new CForumPermissionManager(Domain).Read(frm.PermissionID).Moderator;
        } 
        else 
        {            
            @var["FORUM_NAME"]          = "";
            @var["FORUM_MODERATORS"]    = "";
        }

		try 
        {
			@var["CATEGORY_NAME"]   = new CCategoryManager(Domain).GetCategory(frm.CategoryID).Name;
            @var["CATEGORY_ID"]     = frm.CategoryID;
		} 
        catch 
        {
			@var["CATEGORY_NAME"]   = "";
			@var["CATEGORY_ID"]     = "";
		}
	}

	/// <summary>
	/// Builds labels and values as parallel ';'-separated strings and then splits them. With 3
	/// pages, the labels are "Page 1", "Page 2" and "Page 3" and the values are 0, 1 and 2, so the
	/// labels are one-based while the values match the zero-based page parameter.
	/// </summary>
	private void SetPagesInCombo(PagingData pd, int selected)
	{
		if (pd.PageCount > 0) 
		{			
			StringBuilder displayText   = new StringBuilder();
			StringBuilder optionValues  = new StringBuilder();

			// Create pages text for combo box		
			for (int i = 0 ; i < pd.PageCount ; i ++) 
			{
				displayText.Append("Page ");									    
				displayText.Append((i + 1).ToString());
				
				if (i < pd.PageCount - 1)
					displayText.Append(";");

				optionValues.Append(i);

				if (i < pd.PageCount - 1)
					optionValues.Append(";");
			}
			          
			this.@var["THREAD_PAGES", false] = HTMLCreator.CreateComboOptions(
					displayText.ToString().Split(';'),
					optionValues.ToString().Split(';'),
					selected
					);		

		} 
		else 
		{
			this.@var["THREAD_PAGES", false] = "";
		}
	}	

    /// <summary>
    /// Returns 1 while the template wants more calls and 0 once it reports Complete or Error; each
    /// Continue call fills one row.
    /// </summary>
    public override int Process()
    {
		
		switch (dnf.Process())
		{
			case PageTemplateState.Continue: 

				// Once ContinueCount reaches the number of items on the page, or there is no page
				// data, the table loop is closed instead of filling another row.
				if (pageItems == null || dnf.ContinueCount >= this.pd.PageItemsCount)
                {
				  dnf.EndTable();
                  break;
                }
			
				// Only loop index 0 has rows to fill; other indexes fall through without setting
				// anything.
				switch (dnf.LoopIndex)
				{
				  case 0 :					                    
		  			CThread thread = pageItems[dnf.ContinueCount] as CThread;
                    @var["THREAD_SUBJECT"] = thread.Subject;
                    @var["THREAD_AUTHOR"] = thread.From;
                    @var["THREAD_VIEWS"] = thread.Views;                                        
                    // The opening post is not counted as a reply, so a thread with TotalPost 1
                    // shows 0 replies.
                    @var["THREAD_REPLIES"] = thread.TotalPost - 1; 
                    @var["THREAD_ID"] = thread.ThreadID;
                    @var["THREAD_FREEZED"] = thread.IsFreezed.ToString().ToLower();
                    @var["THREAD_STICKY"] = thread.IsSticky.ToString().ToLower();
                    @var["FORUM_IS_MODERATOR"] = this.moderator.ToString().ToLower();

                    CMessage lastMessage = this.mm.LastPostByThread(thread.ThreadID);

                    // The variables are shared across rows, so a thread without a last message
                    // gets empty strings rather than the previous row's values.
                    if (lastMessage != null) 
				    {
                        @var["MESSAGE_LASTPOST"] = lastMessage.Subject;
					    @var["MESSAGE_LASTPOST_FROM"] = lastMessage.From;					
					    @var["MESSAGE_LASTPOST_DATE"] = lastMessage.DatePosted; 					
				    }
				    else
					{
						@var["MESSAGE_LASTPOST"] = "";
						@var["MESSAGE_LASTPOST_FROM"] = "";					
						@var["MESSAGE_LASTPOST_DATE"] = ""; 											
					}
               
		  		break;

				}				
				break; 
		
			case PageTemplateState.Complete:
			case PageTemplateState.Error: return 0;
			default: return 1;
		}

        return 1;
    }
}             
}
