/*
 * A null user is never sysop, a master key holder always is, and anyone else must hold the SYSOP
 * key in the domain.
 */
using WB.Library;

namespace Forum
{
	public class CForumCommon
	{
		public CForumCommon()
		{}

		public static bool IsSysop(string userid, string domain)
		{
			if (userid == null)
			{
				// guest is not sysop
				return false;
			}

			Accounting ac = new Accounting(domain);
			if (ac.HasMasterKey(userid))
			{
				return true;
			}

			return ac.HasKey("SYSOP", userid);
		}
	}
}
