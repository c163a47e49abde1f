using System.Windows;
using Torrozo.Core.Account;
using Torrozo.Core.Util;
using Triton160.UI.ViewModel;

namespace Torrozo.Triton160.UI.Views
{
    /// <summary>
    /// The login dialog. Log In checks the user name and password with the controller's account
    /// service: on success LoginViewModel keeps the result (the session's user), the user becomes
    /// Triton160UiSystem.CurrentUserName and the dialog closes with true; otherwise it says why and
    /// stays open. Cancel closes it with false.
    /// </summary>
    public partial class MainLogin : Window
    {
        private readonly LoginViewModel _vm = new LoginViewModel();

        public MainLogin()
        {
            InitializeComponent();
            DataContext = _vm;
        }

        public string UserName
        {
            get { return _vm.UserName; }
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            _vm.Password = txtPassword.Password;
            LoginResult result = Singleton<Triton160UiSystem>.Instance.WCF.Account.Login(_vm.UserName, _vm.Password);
            // null: the controller was not reached.
            if (result == null || result.AccountInfo == null)
            {
                txtMessage.Text = (string)FindResource(result == null ? "Login_NoRt" : "Login_Failed");
                return;
            }

            _vm.SetLoginResult(result);
            Singleton<Triton160UiSystem>.Instance.CurrentUserName = _vm.UserName;
            DialogResult = true;
        }
    }
}
