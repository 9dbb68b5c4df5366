/*
 * Turns short error codes into messages for the user and passes them between requests in an
 * "error" query parameter. The redirect helpers build a URL under the request's virtual directory,
 * add the message looked up for the code, and send the browser there. SetError, on the page that
 * receives the redirect, reads that parameter back into template variables.
 */
using WB.Library.Web;
using System.Web;

namespace Profile
{
    public static class ProfileError
    {
        /// <summary>
        /// Copies the "error" parameter into two template variables. The has-error flag is the
        /// string "true" or "false". When no valid error is present, the message is reset to empty
        /// so the template does not show an old one.
        /// </summary>
        internal static void SetError(PageTemplate page, WebParam par)
        {
            if (par.IsValid("error"))
            {
                page.TextVariables["PROFILE_HAS_ERROR"] = "true";
                page.TextVariables["PROFILE_LIST_ERROR", false] = Web.quotEncode(par["error"]);
            }
            else
            {
                page.TextVariables["PROFILE_HAS_ERROR"] = "false";
                page.TextVariables["PROFILE_LIST_ERROR"] = "";
            }
        }

        internal static void RedirectMissingForFill(WebApplication web, string errCode, string value)
        {
            // The message is used as a format string with value as its only argument. Only a
            // message that holds {0}, such as the one for ERR13, changes; all others pass through
            // unchanged.
            web.WebResponse.Redirect("/" + web.WebRequest.VDir + "?error=" + string.Format(GetError(web, errCode), value));
        }

        internal static void RedirectErrorTo(WebApplication web, string baseUrl, string errCode)
        {
            web.HasError = true;
            web.WebResponse.Redirect("/" + web.WebRequest.VDir + baseUrl + "?error=" + GetError(web, errCode));
        }

        internal static void RedirectErrorTo(WebApplication web, string baseUrl, string errCode, params string[] oldParams)
        {
            // A null or empty list falls back to the plain overload, so no trailing "&" is added
            // to the URL.
            if (oldParams == null || oldParams.Length == 0)
            {
                RedirectErrorTo(web, baseUrl, errCode);
            }
            else
            {
                web.HasError = true;
                string url = "/" + web.WebRequest.VDir + baseUrl + "?error=" + GetError(web, errCode);
                // Each old parameter must already be in "name=value" form. For example,
                // "type=List" gives "...?error=<message>&type=List".
                web.WebResponse.Redirect(url + "&" + string.Join("&", oldParams));
            }
        }

        public static string GetError(string domain, string errCode)
        {
            string error = "Error";

            // Unknown codes keep the generic "Error" text. ERR1 and ERR2 share one message.
            switch (errCode)
            {
                case "ERR2":
                case "ERR1":
                    error = "Missing parametter. Can not continue the operation.";
                    break;
                case "ERR3":
                    error = "Could not create the question!";
                    break;
                case "ERR4":
                    error = "Could not update the question.";
                    break;
                case "ERR5":
                    error = "Could not get the items.";
                    break;
                case "ERR6":
                    error = "Could not create the item for list.";
                    break;
                case "ERR7":
                    error = "Could not create the category.";
                    break;
                case "ERR8":
                    error = "Could not delete the category.";
                    break;
                case "ERR9":
                    error = "Could not update the category.";
                    break;
                case "ERR10":
                    error = "Could not add the question to category. May be it was already existed.";
                    break;
                case "ERR11":
                    error = "Could not remove the question to category.";
                    break;
                case "ERR12":
                    error = "Could not update the question's priority in category.";
                    break;
                case "ERR13":
                    error = "'{0}' was a required filed.";
                    break;
                case "ERR14":
                    error = "The question was already exist in this category.";
                    break;
                default:
                    break;
            }

            return error;
        }

        public static string GetError(WebApplication app, string errCode)
        {
            return GetError(app.Domain, errCode);
        }
    }
}
