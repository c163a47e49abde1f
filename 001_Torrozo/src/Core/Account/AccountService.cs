using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Torrozo.Common.Util;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.Account
{
    /// <summary>
    /// Logs users in against the accounts of Config/Account.xml
    /// (&lt;Accounts&gt;&lt;Account AccountId= Password= Role=/&gt;…), read on each call, and keeps the
    /// logged-in users with their sessions for the whole program (the UI's service and the tray
    /// login view share them).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AccountService : IAccountService
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, string> _sessions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LoginResult Login(string userName, string password)
        {
            string storedPassword;
            Account account = Find(userName, out storedPassword);
            if (account == null || storedPassword != password)
            {
                LOG.Write("Login of " + userName + " refused");
                return new LoginResult();
            }

            string sessionId = Guid.NewGuid().ToString();
            lock (_lock)
            {
                _sessions[account.AccountId] = sessionId;
            }
            LOG.Write("User " + account.AccountId + " logged in as " + account.Role);
            return new LoginResult { AccountInfo = account, SessionId = sessionId };
        }

        public void Logout(string userName)
        {
            lock (_lock)
            {
                _sessions.Remove(userName ?? "");
            }
            LOG.Write("User " + userName + " logged out");
        }

        public LoginResult GetAccountInfo(string userName)
        {
            string storedPassword;
            Account account = Find(userName, out storedPassword);
            string sessionId = null;
            lock (_lock)
            {
                _sessions.TryGetValue(userName ?? "", out sessionId);
            }
            return new LoginResult { AccountInfo = account, SessionId = sessionId };
        }

        /// <summary>
        /// The users logged in now, by name.
        /// </summary>
        internal static List<string> GetLoggedInUsers()
        {
            lock (_lock)
            {
                return _sessions.Keys.OrderBy(x => x).ToList();
            }
        }

        private static Account Find(string userName, out string password)
        {
            password = null;
            XmlDocument dom = new XmlDocument();
            dom.Load(PathManager.GetCfgDir() + "Account.xml");
            foreach (XmlElement node in dom.SelectNodes("/Accounts/Account"))
            {
                if (string.Equals(node.GetAttribute("AccountId"), userName, StringComparison.OrdinalIgnoreCase))
                {
                    password = node.GetAttribute("Password");
                    return new Account { AccountId = node.GetAttribute("AccountId"), Role = node.GetAttribute("Role") };
                }
            }
            return null;
        }
    }
}
