/*
 * Starts the operator desktop and owns its app-wide parts. Initialize brings up configuration,
 * logging and the service clients, waits for the controller to report the language, builds the
 * view manager and applies the culture. It then runs the login dialog and shows the main window
 * only after a successful login, with the account's permissions applied. The UI event pump starts
 * only once the main window has loaded, and Terminate stops it before closing the service clients
 * and logging.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Torrozo.Core.Account;
using Torrozo.Core.RT.Log;
using Torrozo.Core.UI.ControlDataContext;
using Torrozo.Core.UI.View.Frame;
using Torrozo.Core.Util;
using Torrozo.Core.Utilities;
using Torrozo.Core.WCF;
using Torrozo.Triton160.UI.Config;
using Torrozo.Triton160.UI.Views;
using Torrozo.Triton160.UI.WCF;
using Torrozo.Triton160.UI.Wcf;
using Torrozo.Triton160.UI.Properties;
using Torrozo.Core.RT.Event;


namespace Torrozo.Triton160.UI
{
    class Triton160UiSystem : Singleton<Triton160UiSystem>
    {
        private UiEvent _event;

        private ViewManager _views;

        public string CurrentUserName { get; set; }

        public Action<string> CultureChanged;

        public string Culture { get; private set; }

        public WcfClient WCF
        {
            get { return Singleton<WcfClient>.Instance; }
        }

        public UiEvent EV
        {
            get { return _event; }
        }

        public bool Initialize()
        {
            try
            {
                // Created before the service clients because WcfClient.Initialize registers with
                // the controller at once and posts its connection message into this queue.
                _event = new UiEvent();

                Singleton<SystemConfigManager>.Instance.Initialize();

                Singleton<LogManager>.Instance.Initialize();

                Singleton<WcfClient>.Instance.Initialize();

                //prepare language
                object language;
                // Polls until the language is non-null; the 100th attempt breaks before sleeping,
                // so there are at most 100 queries and 99 waits of 500 ms, and language may still
                // be null afterwards.
                int count = 0;
                do
                {
                    language = this.WCF.Query.GetConfig("System_Language");
                    count++;
                    if (count == 100)
                        break;
                    Thread.Sleep(500);
                } while (language == null);

                _views = new ViewManager()
                {
                    SystemName = "Triton160",
                    SystemLogo = new BitmapImage(new Uri("pack://application:,,,/Resources/Triton160.ico", UriKind.Absolute)), //logo file
                    UILayoutFile = Singleton<SystemConfigManager>.Instance.GetUiLayoutXmlFile(), //ui file
                    ViewAssembly = "Triton160UI", //each UiLayoutInfo in the UI layout xml file should specify a UI class name. 
                }; //all UI class are in this assembly. 

                // A language value of 2 selects zh-CN; any other value, or no answer, selects
                // en-US. SetCulture needs _views, so it must run after the view manager is built.
                this.SetCulture((language != null && (int)language == 2) ? "zh-CN" : "en-US");
                
                // Creating the window before login means _views.MainWindow already exists when
                // permissions are applied and Show is called.
                _views.ShowMainWindow(false); //just create main window, but not show it
                _views.OnMainWindowLoaded += _views_OnMainWindowLoaded;//raised after main window shown

                //main login window
                MainLogin login = new MainLogin();
                bool? result = login.ShowDialog(); //after login, then show main window
                // A cancelled or failed login leaves the main window hidden, yet Initialize still
                // returns true.
                if (result == true)
                {
                    //permission check
                    Account account = this.WCF.Account.GetAccountInfo(login.UserName).AccountInfo;
                    _views.SetViewPermission(account); //show or hide widgets.

                    _views.MainWindow.Show(); //show main window
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above, including login and permission lookup, is
                // shown to the user and makes Initialize return false.
                System.Windows.Forms.MessageBox.Show(string.Format("系统初始化失败。\r\n{0}", ex.Message), "Triton160 UI系统初始化", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }

        void _views_OnMainWindowLoaded()
        {
            // Events queued during start-up and login wait in the queue until this first start of
            // the pump.
            _event.Start();
        }

        public void Logoff()
        {
            try
            {
                WCF.Account.Logout(CurrentUserName);

                _views.Logoff();
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
        }

        public void Terminate()
        {
            // An exception at any step skips the remaining steps and is only logged.
            try
            {
                _event.Stop();

                Singleton<WcfClient>.Instance.Terminate();
                Singleton<LogManager>.Instance.Terminate();
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
        }

        public void SetCulture(string culture)
        {
            // Resources are swapped before the views and Culture are updated, so CultureChanged
            // subscribers see the new strings and the new Culture value.
            this.SelectCulture(culture);

            _views.SetCulture(culture);

            this.Culture = culture;
            if (CultureChanged != null)
            {
                CultureChanged(culture);
            }
        }

        void SelectCulture(string culture)
        {
            // List all ResourceDictionarys
            List<ResourceDictionary> dictionaryList = Application.Current.Resources.MergedDictionaries.ToList();
            // We want to use this dictionary 
            string requestedCulture = string.Format("Resources/StringResources.{0}.xaml", culture);
            // For zh-CN this looks for a merged dictionary whose source is
            // Resources/StringResources.zh-CN.xaml; if none matches, StringResources.xaml is used
            // instead.
            ResourceDictionary resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == requestedCulture);
            if (resourceDictionary == null)
            {
                requestedCulture = @"StringResources.xaml";
                resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == requestedCulture);
            }

            // If we have the requested resource, remove it from the list and place at the end.            
            if (resourceDictionary != null)
            {
                // WPF looks a key up from the last merged dictionary backwards, so moving the
                // chosen dictionary to the end makes its strings win.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }

            // Both cultures are set on the calling thread only.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
        }
    }
}
