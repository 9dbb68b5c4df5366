/*
 * Answers, per user, whether each account profile field may be edited. The constructor reads one
 * key name per field from the domain's account.wbmsg message file, and every Has* check hands that
 * key plus the user to a fresh Accounting for the domain. Update combines the ten profile checks
 * into a single yes or no for the profile page.
 */
using System;
using WB.Library;

namespace Account
{
  public class CAccountOption
  {
    private String KeyName;
    private String KeyFamily;
    private String KeyBDay;
    private String KeySex;
    private String KeyCompany;
    private String KeyAddress;
    private String KeyCountry;
    private String KeyZipcode;
    private String KeyPhone;
    private String KeyEmail;
    private String KeyPassword;
    private String KeyHint;

    private string domain;

    /// <summary>
    /// Key names are loaded only here, so they stay fixed for the object's life and a later change
    /// to the message file needs a new instance.
    /// </summary>
    public CAccountOption(string domain)
    {
      this.domain = domain;
      this.Load();
    }

    private void Load()
    {
      MessageFile mf = new MessageFile(domain, "account.wbmsg");
      KeyName = mf.GetString(OptionType.Account, "key name");
      KeyFamily = mf.GetString(OptionType.Account, "key family");
      KeyBDay = mf.GetString(OptionType.Account, "key birthday");
      KeySex = mf.GetString(OptionType.Account, "key sex");
      KeyCompany = mf.GetString(OptionType.Account, "key company");
      KeyAddress = mf.GetString(OptionType.Account, "key address");
      KeyCountry = mf.GetString(OptionType.Account, "key country");
      KeyZipcode = mf.GetString(OptionType.Account, "key zipcode");
      KeyPhone = mf.GetString(OptionType.Account, "key phone");
      KeyEmail = mf.GetString(OptionType.Account, "key email");
      KeyPassword = mf.GetString(OptionType.Account, "key pass");
      KeyHint = mf.GetString(OptionType.Account, "key hint");
    }

    /// <summary>
    /// A new Accounting is built on every call, so each Has* check asks Accounting afresh and
    /// nothing per user is cached.
    /// </summary>
    private bool HasKey(String key, String user)
    {
      Accounting acc = new Accounting(domain);
      return acc.HasKey(key, user);
    }

    public bool HasEmail(String user)
    {
      return HasKey(KeyEmail, user);
    }

    public bool HasName(String user)
    {
      return HasKey(KeyName, user);
    }

    public bool HasFamily(String user)
    {
      return HasKey(KeyFamily, user);
    }

    public bool HasBirthday(String user)
    {
      return HasKey(KeyBDay, user);
    }

    public bool HasSex(String user)
    {
      return HasKey(KeySex, user);
    }

    public bool HasCompany(String user)
    {
      return HasKey(KeyCompany, user);
    }

    public bool HasAddress(String user)
    {
      return HasKey(KeyAddress, user);
    }

    public bool HasCountry(String user)
    {
      return HasKey(KeyCountry, user);
    }

    public bool HasZipcode(String user)
    {
      return HasKey(KeyZipcode, user);
    }

    public bool HasPhone(String user)
    {
      return HasKey(KeyPhone, user);
    }

    public bool HasPassword(String user)
    {
      return HasKey(KeyPassword, user);
    }

    public bool HasHint(String user)
    {
      return HasKey(KeyHint, user);
    }

    /// <summary>
    /// True when at least one of the ten profile fields is editable, stopping at the first true
    /// check. The password and hint keys are left out, as their own pages test them separately.
    /// </summary>
    public bool Update(String user)
    {
      return (HasAddress(user) || HasBirthday(user) || HasCompany(user) ||
              HasCountry(user) || HasEmail(user) || HasFamily(user) ||
              HasName(user) || HasPhone(user) || HasSex(user) || HasZipcode(user));
    }
  }
}
