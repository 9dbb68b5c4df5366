/*
 * Shows the add-category form to authenticated sysops by rendering Add.htm with no variables set.
 * For any other user the response is closed and HasError is set.
 */
using WB.Library.Web;

namespace VDir.Config.Category.Add
{
	public class Add : WebApplication
	{		
		TextVariables @var;
		PageTemplate  dnf;
		public Add()
		{
		} // Add

		public override void ProcessBegin()
		{
			// Authenticate
			if(WebResponse.Authenticate() == false) return;
			if(global::Forum.CForumCommon.IsSysop(UserID, Domain) == false)
			{
				// invalid user
				WebResponse.Close(); 
				HasError = true;
				return;
			} // recheck

			@var = new TextVariables();
			dnf = new PageTemplate(@"forum\Admin\category\Add.htm", @var, this);
			WebResponse.Write(dnf.ResolvePage());
		} // ProcessBegin
	} // Add
} // namespace
