/*
 * A settings window over one domain's smtpserver.wbmsg, opened through MessageFile. The
 * constructor builds two tabs of labelled controls. AddText and AddCheck read each option's
 * current value, and Add places the control, names it after its key and records its section and
 * key in fields. On OK every recorded field is written back through SetString or SetList, in the
 * order it was added. Cancel closes without calling any setter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WB.Library;

namespace OBDATEC
{
/// <summary>
/// The message service's settings window. It edits the domain's smtpserver.wbmsg: the Service and
/// Special keys the SMTP server reads and the Base keys of the message service's policy. Each control
/// is named after its key; a list is edited one entry a line.
/// </summary>
public class frmAdmin : Form
{
  /// <summary>
  /// Links a control to the option section and key it is saved under. ok_Click reads only this
  /// list, so a control not added through Add is never written.
  /// </summary>
  private class Field
  {
    public OptionType Type;
    public string Key;
    public Control Control;
  }

  private readonly MessageFile config;
  private readonly List<Field> fields = new List<Field>();

  public frmAdmin(string domain)
  {
    config = new MessageFile(domain, "smtpserver.wbmsg");
    Text = "Message Service - " + domain;
    ClientSize = new Size(520, 480);
    StartPosition = FormStartPosition.CenterScreen;

    TabControl tabs = new TabControl();
    tabs.Location = new Point(8, 8);
    tabs.Size = new Size(504, 428);
    TabPage server = new TabPage("SMTP Server");
    TabPage policy = new TabPage("Policy");
    tabs.TabPages.Add(server);
    tabs.TabPages.Add(policy);
    Controls.Add(tabs);

    // y is the next free row on the current tab. It restarts at 12 for the Policy tab because each
    // page has its own coordinates.
    int y = 12;
    AddText(server, ref y, OptionType.Service, "port", "Port", false);
    AddText(server, ref y, OptionType.Service, "sesout", "Session timeout (s)", false);
    AddText(server, ref y, OptionType.Service, "cmdout", "Command timeout (s)", false);
    AddText(server, ref y, OptionType.Service, "maxmsgsize", "Max. message size (KB)", false);
    AddText(server, ref y, OptionType.Service, "maxrcpt", "Max. recipients", false);
    AddText(server, ref y, OptionType.Service, "maxbadcmd", "Max. bad commands", false);
    AddCheck(server, ref y, OptionType.Service, "auth", "Authentication needed");
    AddText(server, ref y, OptionType.Service, "postuser", "Post user", false);
    AddText(server, ref y, OptionType.Service, "postpass", "Post password", false);
    AddCheck(server, ref y, OptionType.Service, "full log", "Full log");
    // This option belongs to the Special section, unlike the other server-tab options, which use
    // Service.
    AddCheck(server, ref y, OptionType.Special, "valid incoming ip", "Refuse the invalid IPs on connect");

    y = 12;
    AddText(policy, ref y, OptionType.Base, "reject from host", "Refused HELO hosts and IPs", true);
    AddText(policy, ref y, OptionType.Base, "invalid ips", "Invalid IPs", true);
    AddText(policy, ref y, OptionType.Base, "reject from address", "Refused sender addresses", true);
    AddText(policy, ref y, OptionType.Base, "smtp access send", "Account key to send", false);
    AddText(policy, ref y, OptionType.Base, "smtp access rcv", "Account key to receive", false);
    AddCheck(policy, ref y, OptionType.Base, "valid sender relay", "Sender domain must have an MX");
    AddCheck(policy, ref y, OptionType.Base, "local relay", "Unknown senders only to local users");

    Button ok = new Button();
    ok.Name = "ok";
    ok.Text = "OK";
    ok.Location = new Point(352, 446);
    ok.Click += new EventHandler(ok_Click);
    Button cancel = new Button();
    cancel.Text = "Cancel";
    cancel.Location = new Point(436, 446);
    cancel.Click += new EventHandler(cancel_Click);
    Controls.Add(ok);
    Controls.Add(cancel);
    AcceptButton = ok;
    CancelButton = cancel;
  }

  /// <summary>
  /// A list option (list true) gets a 70-pixel multi-line box with one entry per line, joined with
  /// CRLF. A plain option gets a one-line box holding its string value.
  /// </summary>
  private void AddText(TabPage page, ref int y, OptionType type, string key, string label, bool list)
  {
    TextBox box = new TextBox();
    box.Multiline = list;
    box.ScrollBars = list ? ScrollBars.Vertical : ScrollBars.None;
    box.Size = new Size(260, list ? 70 : 20);
    box.Text = list ? string.Join("\r\n", config.GetList(type, key)) : config.GetString(type, key);
    Add(page, ref y, type, key, label, box);
  }

  private void AddCheck(TabPage page, ref int y, OptionType type, string key, string label)
  {
    CheckBox box = new CheckBox();
    box.Size = new Size(260, 20);
    box.Checked = config.GetBoolean(type, key);
    Add(page, ref y, type, key, label, box);
  }

  /// <summary>
  /// The control's Name becomes the key, and the Field entry ties it to its section for saving. y
  /// advances by the control's height plus 8; for example, a 70-pixel list box takes 78 pixels.
  /// </summary>
  private void Add(TabPage page, ref int y, OptionType type, string key, string label, Control control)
  {
    Label l = new Label();
    l.Text = label;
    l.Location = new Point(8, y + 3);
    l.Size = new Size(210, 20);
    control.Name = key;
    control.Location = new Point(222, y);
    page.Controls.Add(l);
    page.Controls.Add(control);
    fields.Add(new Field { Type = type, Key = key, Control = control });
    y += control.Height + 8;
  }

  /// <summary>
  /// Every field is written back, changed or not. Check boxes are stored as the strings "true" or
  /// "false". Multi-line boxes are split on CRLF or LF with empty lines dropped, so blank lines
  /// never become entries. One-line boxes are trimmed.
  /// </summary>
  private void ok_Click(object sender, EventArgs e)
  {
    foreach (Field f in fields)
    {
      CheckBox check = f.Control as CheckBox;
      // Add is only reached from AddText and AddCheck, so a control that is not a CheckBox is a
      // TextBox here.
      TextBox text = f.Control as TextBox;
      if (check != null)
        config.SetString(f.Type, f.Key, check.Checked ? "true" : "false");
      else if (text.Multiline)
        config.SetList(f.Type, f.Key, text.Text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
      else
        config.SetString(f.Type, f.Key, text.Text.Trim());
    }
    Close();
  }

  /// <summary>
  /// Edits are discarded simply because no Set method is called.
  /// </summary>
  private void cancel_Click(object sender, EventArgs e)
  {
    Close();
  }
}
}
