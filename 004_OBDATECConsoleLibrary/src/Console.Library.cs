/*
 * Turns text command lines into settings on a ModuleSettings object and can install a plugin on
 * the server. ExecCommand splits each line on spaces, maps the first token through the commands
 * table to a WBCommands name, and writes a later token into the settings. Lines starting with
 * "#NAME" or "#DEFPORT" instead store their value in the table, where later delegate and port
 * lines read it. So these lines must come first to take effect.
 */
using System;
using System.Text;
using System.Collections;
using WB.Library.Exporter;
using WB.Library;

namespace OBDATEC.Console.Library
{
	public class PluginInstaller
	{
		private string domain;
		private IWBServer wb;
		/// <summary>
		/// Maps a command token to a WBCommands name, and also holds the "#NAME" and "#DEFPORT"
		/// values.
		/// </summary>
		private Hashtable commands;
		private string _dllName="";
		
		public PluginInstaller(string domain, IWBServer wb, Hashtable commands)
		{
			this.domain = domain;
			this.wb     = wb;
			this.commands = commands;
		}
		
		public PluginInstaller(string domain, IWBServer wb)
		{
			this.domain = domain;
			this.wb     = wb;
			commands = new Hashtable();
			commands["#NAME"]    = "";
			commands["#DEFPORT"] = "-1";
			string[] str = Enum.GetNames(typeof(WBCommands));
			// Keys are "WB_0", "WB_1" and so on, matched to the enum names in the order
			// Enum.GetNames returns them.
			for(int i=0;i<str.Length;i++)commands.Add("WB_"+i, str[i]);
		}

		public string PluginFullName
		{
			get { return _dllName; }
		}
		
		public void ExecCommand(string str, ref ModuleSettings ms)
		{
			if(str.StartsWith("#NAME") == false &&
				str.StartsWith("#DEFPORT") == false)
			{
				string[] cmd = str.Split(' ');
				switch(GetCommand(cmd[0]))
				{
					case WBCommands.WB_AccountKey:
						ms.SettingsManager.AddKey(cmd[2]);
						break;
					case WBCommands.WB_Delegate: 
						_dllName = cmd[1];
						// cmd[1] must contain a '!'; the parts before and after it are passed as
						// two separate arguments.
						wb.Management.Module.InstallPlugin(domain, cmd[1].Split('!')[0], cmd[1].Split('!')[1],
							commands["#NAME"].ToString());
						break;
					case WBCommands.WB_DelegatePort:
						ms.SettingsManager.AddIP(cmd[2] + ":" + commands["#DEFPORT"]);
						break;
					case WBCommands.WB_LicenseModel:
						ms.AuditMode = (AuditMode)Convert.ToInt32(cmd[2]);
						break;
					case WBCommands.WB_LoadCommand:
						ms.LoadCommand = this.AddNewLine(ms.LoadCommand, cmd[2]);
						break;
					case WBCommands.WB_MaxConnection:
						int i = Convert.ToInt32(cmd[2]);
						// Values above ChannelNumber, and -1, are set to ChannelNumber.
						if((i > wb.ChannelNumber) || (i==-1))i = wb.ChannelNumber;
						ms.Connections = i;
						break;
					case WBCommands.WB_ModuleConnectTimeout:
						ms.ConnectTimeout = Convert.ToInt32(cmd[2]);
						break;
					case WBCommands.WB_ModuleDelayedTime:
						ms.SendTimeout = Convert.ToInt32(cmd[2]);

						break;
					case WBCommands.WB_ModuleLivingTime:
						ms.ReceiveTimeout = Convert.ToInt32(cmd[2]);
						break;
					case WBCommands.WB_ModuleName:
						break;
					case WBCommands.WB_ModuleType:
						ms.ModuleType = (ModuleType)Enum.Parse(typeof(ModuleType), cmd[2], true);
						break;
					case WBCommands.WB_RestartCommand:
						ms.RestartCommand = AddNewLine(ms.RestartCommand, cmd[2]);
						break;
					case WBCommands.WB_StartCommand:
						ms.StartCommand = AddNewLine(ms.StartCommand, cmd[2]);
						break;
					case WBCommands.WB_StopCommand:
						ms.StopCommand = AddNewLine(ms.StopCommand, cmd[2]);
						break;
					case WBCommands.WB_ThreadVisible:
						// The token is read as a number, and any nonzero value gives true.
						ms.AutoStart = Convert.ToBoolean(Convert.ToInt16(cmd[2]));
						break;
					case WBCommands.WB_UnloadCommand:
						ms.UnloadCommand = AddNewLine(ms.UnloadCommand, cmd[2]);
						break;
					case WBCommands.WB_ModuleSwitch:
						ms.Enabled = Boolean.Parse(cmd[2]);
						break;
				}
			}
			else
			{
				// Stores everything after the keyword and one space.
				if(str.StartsWith("#NAME") == true)commands["#NAME"] = str.Substring("#NAME ".Length);
				else commands["#DEFPORT"] = str.Substring("#DEFPORT ".Length); 
			}
		}
		
		private WBCommands GetCommand(string cmd)
		{
			// A token with no entry in the table gives null, so ToString throws.
			return (WBCommands)Enum.Parse(typeof(WBCommands), commands[cmd].ToString(), true);
		}
		
		/// <summary>
		/// Joins lines with CRLF, adding one only if source does not already end with it. For
		/// example, "a" and "b" give "a\r\nb". An empty source gives "\r\nb", and the leading CRLF
		/// is then removed to give "b".
		/// </summary>
		private string AddNewLine(string source, string newLine)
		{
			if(source == null)return newLine;
			StringBuilder sb = new StringBuilder(source);
			if(source.EndsWith("\r\n")==false)sb.Append("\r\n");
			sb.Append(newLine);     
			string tmp = sb.ToString();
			if(tmp.StartsWith("\r\n") == true)tmp = tmp.Substring(2);
			return tmp;
		}
	}
}
