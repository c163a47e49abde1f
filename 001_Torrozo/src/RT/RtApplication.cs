/*
 * Hosts the Triton160 RT server as a Windows Forms application context that lives in the system
 * tray. Construction first claims a named mutex so that only one instance runs. Init then brings
 * up the core services in dependency order, and the process exits if any step throws. Finally a
 * tray icon is shown whose menu opens the login view or exits. Terminate shuts the services down
 * roughly in reverse order from the finalizer, and UpdateCultureResource is shared with RTEntity
 * so a language change reaches both this assembly's resources and the core library.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Torrozo.Common.Util;
using Torrozo.Core.Account;
using Torrozo.Core.Backend;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.RT.ConfigCenter;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.DataCollection;
using Torrozo.Core.RT.DBCore;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.RT.Job;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.Util;
using Torrozo.Core.WCF;
using Torrozo.RT.FactoryAutomation;
using Torrozo.RT.Module;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT;
using Torrozo.Triton160.RT.DataCenter;
using Torrozo.Triton160.RT.Device;
using Torrozo.RT.Properties;
using Torrozo.Triton160.RT.Module;

namespace Torrozo.RT
{
    /// <summary>
    /// Object represents the application to the current AppDomain for a Windows Forms application.
    /// </summary>
    internal class RtApplication : ApplicationContext
    {
        /// <summary>
        /// Static, so the named mutex stays referenced for the life of the process and the
        /// single-instance claim is not lost when the constructor returns.
        /// </summary>
        private static Mutex _mutex;

        #region Constructor
        public RtApplication()
        {
            // check whether any running instances
            CheckAnotherInstanceRunning("Triton160.RT");

            // A failed Init has already logged and shown the error, so the process exits with code
            // 0 before any tray icon appears.
            if (!Init())
            {
                Environment.Exit(0);
            }

            InitIconDisplay();
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Shutdown is tied to finalization; ConfirmExit calls Environment.Exit without calling
        /// Terminate itself.
        /// </summary>
        ~RtApplication()
        {
            Terminate();
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        public bool Init()
        {
            // Culture starts at en-US so startup messages are English; it is replaced once the SC
            // settings can be read.
            try
            {
                // Set RT Culture
                Resources.Culture = new CultureInfo("en-US");

                // For application
                Singleton<LogManager>.Instance.Initialize();
                Singleton<ConfigManager>.Instance.Initialize();
                // A missing PostgreSQL connection-string entry throws here and aborts startup
                // through the catch below.
                Singleton<DatabaseManager>.Instance.Initialize(ConfigurationManager.ConnectionStrings["PostgreSQL"].ConnectionString,
                                                               "triton160db", PathManager.GetCfgDir() + "SqlUpdate.sql");
                Singleton<EventManager>.Instance.Initialize(PathManager.GetCfgDir() + "EventDefine.xml", true, true, false, PathManager.GetCfgDir() + "RtEventDefine.xml");
                Singleton<OperationManager>.Instance.Initialize();
                Singleton<DataManager>.Instance.Initialize();
                Singleton<RecipeFileManager>.Instance.Initialize(new RtRecipeFileContext());
                Singleton<WcfServiceManager>.Instance.Initialize(
                    new[]
                        {
                            typeof (AccountService), 
                            typeof(Torrozo.Triton160.RT.WCF.InvokeService), 
                            typeof (Torrozo.Triton160.RT.WCF.QueryDataService),
                            typeof (Torrozo.Triton160.RT.WCF.RecipeService),
                        });

                // SC settings must be loaded before the language lookup below; a false result is
                // turned into an exception so it takes the common failure path.
                if (!Singleton<SCManager>.Instance.Initialize())
                    throw new Exception("SC System Initialize false.");

                // A value of 2 selects zh-CN and anything else selects en-US, the same rule
                // RTEntity applies when System_Language changes at runtime.
                UpdateCultureResource((int)SC.GetItemValue("System_Language") == 2 ? "zh-CN" : "en-US");

                Singleton<LeakCheckResultManager>.Instance.Initialize();

                // Each key of ioFiles names an IO group with its definition file, and ioRegister
                // holds an int array under the same key; the interlock file is shared by all
                // groups.
                string interlockPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\", "Interlock.triton160.xml");
                Dictionary<string, string> ioFiles = new Dictionary<string, string>();
                Dictionary<string, int[]> ioRegister = new Dictionary<string, int[]>();
                if (!string.IsNullOrEmpty("_ioDefineTriton160.xml"))
                {
                    ioFiles["local"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\", "_ioDefineTriton160.xml");
                    ioRegister["local"] = new[] {20, 0, 2000, 1000};
                }
                if (!string.IsNullOrEmpty(string.Empty))
                {
                    ioFiles["remote"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\", string.Empty);
                    ioRegister["remote"] = new[] {0, 0, 0, 0};
                }

                // The names of LogicDi's public fields are passed to the IO group manager as tag
                // names.
                var tagName = new List<string>();
                foreach (var field in typeof(LogicDi).GetFields())
                {
                    tagName.Add(field.Name);
                }

                Singleton<IOGroupManager>.Instance.Initialize(ioFiles, interlockPath, ioRegister, tagName);
                Singleton<DeviceManager>.Instance.Initialize(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\", "DeviceModel.Hz.xml"),
                                                            ModuleName.Triton160.ToString());
                // RTEntity subscribes its operations and attaches its event handlers here, after
                // the event, operation and device managers are initialized.
                Singleton<RTEntity>.Instance.Initialize();

                Singleton<DataCollectionManager>.Instance.Initialize(new RtDataCollectionCallback());
                Singleton<JobManager>.Instance.Initialize();
                RtInstance.SetDefaultConfig();
                Singleton<Torrozo.Core.RT.Key.KeyManager>.Instance.Initialize(DeviceModel.PlcDateTime);
                Singleton<FaManager>.Instance.Initialize();

            }
            catch (Exception ex)
            {
                // An exception from any step lands here; it is logged and shown with its message,
                // and Init returns false so the constructor exits.
                LOG.Write(ex, "System Initialize Failed");
                System.Windows.Forms.MessageBox.Show("System Initialize Failed, please check the log file for detail information. \r\n" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Terminates.
        /// </summary>
        public void Terminate()
        {
            // All shutdowns share one try block, so the first one that throws skips every later
            // one; the database manager closes last.
            try
            {
                Singleton<FaManager>.Instance.Terminate();
                Singleton<JobManager>.Instance.Terminate();
                Singleton<RTEntity>.Instance.Terminate();
                Singleton<DeviceManager>.Instance.Terminate();
                Singleton<IOGroupManager>.Instance.Terminate();
                Singleton<SCManager>.Instance.Terminate();
                Singleton<DataCollectionManager>.Instance.Terminate();
                Singleton<WcfServiceManager>.Instance.Terminate();
                Singleton<EventManager>.Instance.Terminate();
                Singleton<LogManager>.Instance.Terminate();
                Singleton<DatabaseManager>.Instance.Terminate();
            }
            catch (Exception e)
            {
                LOG.Write(e);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// The mutex is created already owned, so createdNew is false only when another process holds
        /// or has held the name.
        /// </summary>
        private void CheckAnotherInstanceRunning(string appName)
        {
            bool createdNew;
            // Passing true requests initial ownership, and createdNew reports whether this call
            // created the named mutex.
            _mutex = new Mutex(true, appName, out createdNew);
            if (!createdNew)
            {
                // if another instance is running， wait no more than 1000 milliseconds，then no permission to visit manager resource， we should close the new one
                bool isGot = _mutex.WaitOne(1000);
                // The one-second wait lets a closing instance release the name; if ownership is
                // still not obtained, the user is told and the process exits.
                if (!isGot)
                {
                    string msg = appName + " is already running，can not start again";
                    System.Windows.Forms.MessageBox.Show(msg, appName + " Launch Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    Environment.Exit(0);
                }
            }
        }

        #endregion

        #region Notify Icon
        /// <summary>
        /// Created together with the context, but shown only after a successful Init.
        /// </summary>
        private readonly System.Windows.Forms.NotifyIcon _notifyIcon = new System.Windows.Forms.NotifyIcon();

        /// <summary>
        /// Inits the icon display.
        /// </summary>
        private void InitIconDisplay()
        {
            // The &L and &Q markers give the menu items keyboard accelerators.
            System.Windows.Forms.MenuItem menuLogin = new System.Windows.Forms.MenuItem(string.Format("Login {0} RT Server(&L)", ModuleName.Triton160), ConfirmLogin);
            System.Windows.Forms.MenuItem menuExit = new System.Windows.Forms.MenuItem(string.Format("Exit {0} RT Server(&Q)", ModuleName.Triton160), ConfirmExit);
            _notifyIcon.Icon = Resources.logo;
            _notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(new[] { menuLogin, menuExit });
            _notifyIcon.Visible = true;
            _notifyIcon.Text = string.Format("{0} RT Server", ModuleName.Triton160);
        }

        private void ConfirmLogin(object sender, EventArgs e)
        {
            LOG.Write("user login server");
            UserLoginView.Display();
        }

        /// <summary>
        /// Confirms the exit.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ConfirmExit(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(string.Format("are you sure you want to exit {0} RT server?", ModuleName.Triton160), "",
                                                    System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // On confirmation the icon is disposed first so it leaves the tray, then the
                // login-view updates stop and the process exits with code 0.
                _notifyIcon.Dispose();
                UserLoginView.StopUpdate();
                Environment.Exit(0);
            }
        }

        #endregion

        public static void UpdateCultureResource(string culture)
        {
            // Sets this assembly's resource culture and then the core library's, so both use the
            // same culture name, such as "zh-CN".
            Resources.Culture = new CultureInfo(culture);
            Torrozo.Core.Utilities.CultureSupported.UpdateCoreCultureResource(culture);
        }
    }
}
