/*
 * Holds one online user's row for the who's-online page, with most display values prepared as HTML
 * in the constructor. The constructor stores the session data and builds a mailto link from user
 * and domain. It then looks up the user through Accounting for that domain to fill sex, name and
 * class. When no account is found, these fields and the email link become placeholder images.
 * Properties mostly return the prepared values, while Date, Time and Duration are derived from the
 * sign-on time on each read.
 */
using System;
using System.Net;

namespace VDir
{
    class CWhos
    {
        String _user;
        String _place;
        int _chn;
        long _totSnd;
        long _totRcv;
        DateTime _time;
        string _domain;
        string _class;
        string _sex;
        string _name;
        string _family;
        string _email;

        public CWhos(string domain, int chn, String user, String place, DateTime time, long send, long receive)
        {
            _totRcv = receive;
            _totSnd = send;
            _user = user;
            _domain = domain;
            _chn = chn;
            _place = place;
            _time = time;
            // The address is the user and domain joined with @, and it is HTML-encoded before
            // being placed in the link attribute.
            _email = _user + "@" + _domain;
            _email = String.Format("<a href=\"mailto:{0}\"><img src=/whos/Email.gif border=0></a>", WebUtility.HtmlEncode(_email));
            WB.Library.Accounting act = new WB.Library.Accounting(domain);
            WB.Library.UserAccount uact = act.GetUser(user);
            // A null account means the user has no record in this domain, so placeholders replace
            // every account-based field.
            if (uact != null)
            {
                // A true Sex selects the Female image; false selects the male image.
                if (uact.Sex)
                    _sex = "<img src=/whos/Female.gif>";
                else
                    _sex = "<img src=/whos/male.gif>";
                _name = WebUtility.HtmlEncode(uact.FirstName);
                _family = WebUtility.HtmlEncode(uact.LastName);
                _class = WebUtility.HtmlEncode(uact.CurrentClass);
            }
            else
            {
                _email = "<img src=/whos/none.gif>";
                _sex = "<img src=/whos/none.gif>";
                // Name stays empty while family holds the placeholder, so FullName renders as a
                // space followed by the image.
                _name = "";
                _family = "<img src=/whos/none.gif>";
                _class = "<img src=/whos/none.gif>";
            }
        }

        public long Receive
        {
            get
            {
                return _totRcv;
            }
        }

        public long Send
        {
            get
            {
                return _totSnd;
            }
        }

        public string Email
        {
            get
            {
                return _email;
            }
        }

        /// <summary>
        /// Date and Time use the current culture's short date and time patterns.
        /// </summary>
        public string Date
        {
            get
            {
                return _time.ToShortDateString();
            }
        }

        public string Time
        {
            get
            {
                return _time.ToShortTimeString();
            }
        }

        public TimeSpan Duration
        {
            get
            {
                // Measured against the current clock on every read, so the value grows between
                // calls. For example, a sign-on at 10:00 read at 10:45 gives 45 minutes.
                return DateTime.Now - _time;
            }
        }

        public int Channel
        {
            get
            {
                return _chn;
            }
        }

        public string UserID
        {
            get
            {
                return _user;
            }
        }

        public string Place
        {
            get
            {
                return _place;
            }
        }

        public string Sex
        {
            get
            {
                return _sex;
            }
        }

        public string FullName
        {
            get
            {
                // Both parts are already encoded or placeholders, and they are joined with a
                // single space.
                return _name + " " + _family;
            }
        }

        public string Class
        {
            get
            {
                return _class;
            }
        }
    }
}
