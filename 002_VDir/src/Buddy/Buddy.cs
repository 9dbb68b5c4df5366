/*
 * Renders the buddy list page. ProcessBegin authenticates the user and applies at most one posted
 * command to the buddy and ignore managers: add or remove a buddy, ignore or allow a person, or
 * send an offline message. It then loads both lists into fields. Process uses those fields to fill
 * one template row per buddy, so ProcessBegin must run first.
 */
using System;
using System.Web;
using System.Web.SessionState;
using WB.Library.Web;
using WB.Library.Security;

using IMServer.DB;

namespace VDir.Buddy
{
	/// <summary>
	/// Summary description for Buddy.
	/// </summary>
	public class Buddy:WebApplication
	{
		WebParam par;
		TextVariables var;
		PageTemplate dnf;

		BuddyManager buddymng;
		IgnoredManager ignoremng;

		string[] buddies;
		string[] ignored;

		public Buddy()
		{
		}

		public override void ProcessBegin()
		{
			if(!WebResponse.Authenticate())
				return;

			var = new TextVariables();
			dnf = new PageTemplate("chitchatter\\buddy\\list.html",var,this);

			par = new WebParam(WebRequest);

			var.Register(new string[] { "BUDDY_LIST" });

			buddymng = new BuddyManager(UserID,Domain);
			ignoremng = new IgnoredManager(UserID,Domain);

			// Commands run only on postback when both cmd and person are present, cmd is matched
			// case-insensitively, and unknown values do nothing.
			if(WebRequest.IsPostBack && par.IsValid("cmd") && par.IsValid("person"))
			{
				string person = par["person"];

				switch(par["cmd"].ToLower())
				{
					case "add":
						buddymng.AddBuddy(person);
						break;

					case "del":
						buddymng.RemoveBuddy(person);
						break;

					case "ignore":
						ignoremng.AddIgnored(person);
						break;

					case "allow":
						ignoremng.RemoveIgnored(person);
						break;
					case "offline" :
						// Line breaks become <br>, and absent or empty text sends nothing.
						string msg = par.IsValid("offline")==true?par["offline"].Replace("\r\n", "<br>"):"";
						if(msg.Length>0)
						{
							OfflineMessageManager ofmg =new OfflineMessageManager(UserID,Domain);
							ofmg.SendMessage(UserID,person,msg);
						}
						
						break;
				}
			}

			// Lists are read after the command so the page shows its effect.
			buddies = buddymng.GetUserBuddies();
			var["BUDDY_COUNT"] = buddies.Length;
			ignored = ignoremng.GetUserIgnored();
		}

		public override int Process()
		{
			if(!WebRequest.IsAuthenticatedOK)
				return -1;

			switch(dnf.Process())
			{
				case PageTemplateState.Continue:
					int loopidx = dnf.LoopIndex;

					// ContinueCount indexes rows of loop 0: with 3 buddies, rows 0 to 2 are filled
					// and the table ends at count 3.
					if(loopidx==0 && dnf.ContinueCount<buddies.Length)
					{
						string buddy = buddies[dnf.ContinueCount];

						var["BUDDY_USERID"] = buddy;
						// Set to "true" or "false" depending on whether the buddy is in the
						// ignored list.
						var["BUDDY_IGNORED"] = (Array.IndexOf(ignored,buddy)!=-1).ToString().ToLower();
					}

					if(dnf.ContinueCount==buddies.Length)
						dnf.EndTable();

					return 1;
				case PageTemplateState.Complete:
					
					return 0;
			}

			return 1;
		}
	}
}
