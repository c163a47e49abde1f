using System.ServiceModel;

namespace Torrozo.Core.Account
{
    [ServiceContract]
    public interface IAccountService
    {
        /// <summary>
        /// Logs userName in when password is the account's; otherwise AccountInfo is null.
        /// </summary>
        [OperationContract]
        LoginResult Login(string userName, string password);

        [OperationContract]
        void Logout(string userName);

        /// <summary>
        /// The account of userName (null AccountInfo for an unknown user) and its session.
        /// </summary>
        [OperationContract]
        LoginResult GetAccountInfo(string userName);
    }
}
