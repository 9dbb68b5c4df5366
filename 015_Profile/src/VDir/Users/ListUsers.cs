/*
 * Lists the answer entries that the answer manager's GetAnswersList returns for the current
 * domain. ProcessBegin loads them once and registers the loop. Each Continue on loop 0 fills one
 * row from the next entry until EndTable closes the table.
 */
using WB.Library.Web;
using Profile.DAL.Data;
using Profile.DAL.Manager;
using Profile.DAL;

namespace VDir.Users
{
    public class ListUsers : WebApplication
    {
        WebParam _par;
        UserAnswer[] _answers;
        PageTemplate _dnf;
        TextVariables _var;
        public ListUsers()
        {
        }

        public override void ProcessBegin()
        {
            _var = new TextVariables();
            _var.AutoEncodeDecode = true;
            _dnf = new PageTemplate(@"profile\user\list\index.htm", _var, this);
            _par = new WebParam(WebRequest);

            ProfileAnswerManager man = new ProfileAnswerManager(this.Domain);
            _answers = man.GetAnswersList();
            _var.Register("PROFILE_ANSWER_LIST");
        }

        /// <summary>
        /// Returns 0 once the template is complete and 1 while more steps remain. Loop indexes
        /// other than 0 are ignored.
        /// </summary>
        public override int Process()
        {
            switch (_dnf.Process())
            {
                case PageTemplateState.Continue:
                    switch (_dnf.LoopIndex)
                    {
                        case 0:
                            if (_dnf.ContinueCount < _answers.Length)
                            {
                                UserAnswer ua = _answers[_dnf.ContinueCount];

                                _var["PROFILE_USERANSWER_USERID"] = ua.UserID;
                                _var["PROFILE_USERANSWER_NAME"] = ua.Name;
                                _var["PROFILE_USERANSWER_DESC"] = ua.Description;
                                // The row id variable holds the entry's CategoryID.
                                _var["PROFILE_USERANSWER_ID"] = ua.CategoryID;
                            }
                            else
                                _dnf.EndTable();
                            break;
                        default:
                            break;
                    }
                    break;
                case PageTemplateState.Complete:
                    return 0;
                case PageTemplateState.Error:
                default:
                    break;
            }
            return 1;
        }
    }
}
