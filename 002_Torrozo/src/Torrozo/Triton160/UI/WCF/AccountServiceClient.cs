/*
 * Client proxy for the controller's account service (login, logout, account lookup). A failed
 * call returns null.
 */
using Torrozo.Core.Account;
using Torrozo.Core.WCF;

namespace Torrozo.Triton160.UI.WCF
{
    /// <summary>
    /// Callers get back only the remote result or its default. MainLogin reads a null result as the
    /// controller not being reached, and a result without AccountInfo as a refused login.
    /// </summary>
    public class AccountServiceClient : ServiceClientWrapper<IAccountService>, IAccountService
    {
        public AccountServiceClient()
            : base("Client_IAccountService", "AccountService")
        {
        }

        #region IAccountService Members

        public LoginResult Login(string userName, string password)
        {
            LoginResult result = null;
            Invoke(svc => { result = svc.Login(userName, password); });
            return result;
        }

        public void Logout(string userName)
        {
            // Logout returns nothing, so the caller cannot see whether the call reached the
            // controller.
            Invoke(svc => { svc.Logout(userName); });
        }

        public LoginResult GetAccountInfo(string userName)
        {
            LoginResult result = null;
            Invoke(svc => { result = svc.GetAccountInfo(userName); });
            return result;
        }

        #endregion
    }
}
