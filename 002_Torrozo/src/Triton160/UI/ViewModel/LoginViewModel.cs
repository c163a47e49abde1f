/*
 * Holds login form input and the outcome of a login. SetLoginResult writes the result's account
 * and a super-user flag into the shared Globals.Session store, then mirrors the account, session
 * id and role into this view model's own properties.
 */
using System;
using Torrozo.Core.Account;
using Torrozo.Core.Util;

namespace Triton160.UI.ViewModel
{
    public class LoginViewModel
    {
        #region Constructor
        /// <summary>
        /// Credentials start empty, and AccountInfo starts as a new Account, so it is non-null
        /// until SetLoginResult replaces it.
        /// </summary>
        public LoginViewModel()
        {
            UserName = string.Empty;
            Password = string.Empty;
            AccountInfo = new Account();
        }
        #endregion

        #region Property

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        public string Password
        {
            get
            {                
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        public Account AccountInfo
        {
            get;
            set;
        }

        public string SessionId
        {
            get;
            set;
        }

        public string Role
        {
            get;
            set;
        }

        #endregion

        public void SetLoginResult(LoginResult result)
        {
            Globals.Session["CurrentUser"] = result.AccountInfo;
            // True only for a non-null account whose id equals "torrozo" ignoring case, so
            // "TORROZO" qualifies and a null account gives false.
            Globals.Session["IsSuperUser"] = result.AccountInfo != null && String.Compare(result.AccountInfo.AccountId, "torrozo", true) == 0;
            AccountInfo = result.AccountInfo;
            SessionId = result.SessionId;
            // Reads the AccountInfo just assigned above, and gives a null Role when the result
            // carried no account.
            Role = AccountInfo != null ? AccountInfo.Role : null;
        }

        #region Member

        private string _userName = "";
        private string _password = "";

        #endregion
    }
}
