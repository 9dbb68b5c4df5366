/*
 * Builds the who's-online page for the requesting session's domain. ProcessBegin snapshots each
 * online user of that domain into a CWhos row and registers the template variables. Process is
 * then called repeatedly and fills one row per template loop pass. ProcessEnd clears the rows and
 * resets the template. The row list and the end counter are shared across these three calls, so
 * ProcessBegin must run before Process.
 */
using System;
using System.Collections.Generic;
using System.Net;
using WB.Library.Web;
using WB.Library;
using WB.Utility;

namespace VDir
{
    public class BelvelorWhos : WebApplication
    {
        WebParam par;
        TextVariables var;
        PageTemplate dnf;
        Domain theDomain;
        /// <summary>
        /// Row count captured when the template loop starts; Process compares ContinueCount against
        /// it to decide between filling a row and closing the table.
        /// </summary>
        int end;
        /// <summary>
        /// Filled by ProcessBegin; the initializer runs only once per instance, so ProcessEnd has
        /// to empty the list before the next request.
        /// </summary>
        private List<CWhos> list = new List<CWhos>();

        public BelvelorWhos()
        {

        }

        public override void ProcessBegin()
        {
            var = new TextVariables(false);
            dnf = new PageTemplate("whos\\users.htm", this);
            par = new WebParam(WebRequest);
            dnf.TextVariables = var;
            var.Register("UsersList");
            theDomain = ((DomainCollection)WB.Management.Domain.AllDomains)[WebRequest.Session.Domain];
            OnlineUserCollection ouc = theDomain.Onlines;
            for (int i = 0; i < ouc.Count; i++)
             {
                 // When the online entry's UserID is an IP address it is shown as is; otherwise
                 // the linked user record's UserID is used.
                 list.Add(new CWhos(WebRequest.Session.Domain, ouc[i].Channel.Index, 
                    HelperUtility.IsIP( ouc[i].UserID) == false ? ouc[i].User.UserID : ouc[i].UserID,
                    ouc[i].Place, ouc[i].SingOnTime,
                    ouc[i].Channel.TotalBytesSent, ouc[i].Channel.TotalBytesReceived));
             }
        } 

        public override int Process()
        {
            // The template drives the loop: each call advances it one step, and the state it
            // returns decides what gets filled.
            switch (dnf.Process())
            {
                case PageTemplateState.Continue:
                    int idx = dnf.LoopIndex;
                    // End is set only on the first pass (LoopIndex 0), so the row count stays
                    // fixed for the rest of the loop.
                    if (idx == 0)
                        end = list.Count;
                    // ContinueCount picks the row. With 3 rows, passes 0 to 2 fill the variables
                    // and pass 3 ends the table.
                    if (dnf.ContinueCount < end)
                    {
                        var["Users_Total"] = end;
                        var["Channel_Number"] = list[dnf.ContinueCount].Channel;
                        var["UserID"] = WebUtility.HtmlEncode(list[dnf.ContinueCount].UserID);
                        var["User_Sex"] = list[dnf.ContinueCount].Sex;
                        var["User_Email"] = list[dnf.ContinueCount].Email;
                        var["User_FullName"] = list[dnf.ContinueCount].FullName;
                        var["User_Class"] = list[dnf.ContinueCount].Class;
                        string tmp = list[dnf.ContinueCount].Place;
                        // Places longer than 20 characters become their first 19 plus "...", so a
                        // 25-character place shows as 22 characters; a place of exactly 20
                        // characters is kept whole.
                        var["User_Place"] = WebUtility.HtmlEncode((tmp.Length > 20) ? tmp.Substring(0, 19) + "..." : tmp);
                        var["Login_Time"] = list[dnf.ContinueCount].Time;
                        var["Login_Date"] = list[dnf.ContinueCount].Date;
                        var["Login_Duration"] = list[dnf.ContinueCount].Duration;
                        var["Channel_Send"] = list[dnf.ContinueCount].Send;
                        var["Channel_Receive"] = list[dnf.ContinueCount].Receive;
                    }
                    else if (dnf.ContinueCount == end) dnf.EndTable();
                    // Returns 1 for Continue and for any unlisted state, and 0 only when the
                    // template reports Complete.
                    return 1;
                case PageTemplateState.Complete:
                    return 0;

                default:
                    return 1;
            }
        }

        public override void ProcessEnd()
        {
            // Resetting list and end lets the next ProcessBegin start empty instead of appending
            // to this request's rows.
            list.Clear();
            end = 0;
            dnf.Reset();
        }
    }
}
