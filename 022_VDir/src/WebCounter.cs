namespace VDir
{
	using System;
	using System.IO;
	using System.Reflection;
	using WB.Library;
	using WB.Library.Web;
	using WB.Utility;

	/// <summary>
	/// Summary description for WebCounter.
	/// </summary>
	public class WebCounter : WebApplication
	{
		#region Properties
		#region MsgPath(string)
		/// <summary>
		/// Get MsgPath
		/// </summary>
		public string MsgPath
		{
			get
			{
				return base.WebRequest.GetDomainPathByHost() + @"\WebCounter.wbmsg";
			}
		}
		#endregion

		#region DBSource(string)
		/// <summary>
		/// Get DBSource
		/// </summary>
		public string DBSource
		{
			get
			{
				return base.WebRequest.GetDomainPathByHost() + @"\WebCounter.mdb";
			}
		}
		#endregion
		#endregion

		#region Fields
		WB.Library.Web.TextVariables var;
		WB.Library.Web.PageTemplate dnf;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public WebCounter()
		{
			base.Component = true;
		}
		#endregion

		#region Functions

		#region Auto Function
		public override void ProcessBegin()
		{
			// On first use, the database and settings file are copied from embedded resources into
			// the domain folder, so later hits reuse the files on disk.
			if(!File.Exists(DBSource))
				HelperUtility.GetResource(Assembly.GetExecutingAssembly(), "WebCounter.mdb", DBSource);

			if(!File.Exists(MsgPath))
				HelperUtility.GetResource(Assembly.GetExecutingAssembly(), "WebCounter.wbmsg", MsgPath);
		}

		public override void ProcessEnd()
		{
			XmlMessageFile msg = new XmlMessageFile(MsgPath);

			var = new TextVariables(true);

			dnf = new PageTemplate(@"WebCounter\Count.htm", var, this);
			// The "multi-hit" setting, negated, is passed as oncePerDay: true means every hit is
			// counted. The count, or -1 if the database cannot be opened, fills the template
			// variable.
			var["Counter_Number"] = new CCounterDB(DBSource, !msg.GetBoolean(OptionType.Exception, "multi-hit")).Add(base.WebRequest.Uri, base.WebRequest.ClientIP);
			base.WebResponse.BufferStream.Write(dnf.ResolvePage());
			// The template is reset after its output has been written.
			dnf.Reset();
			
		}
		#endregion
		#endregion
	}
}
