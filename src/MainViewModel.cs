/*
 * Holds all installer state shown by the window. Most properties read and write Burn string
 * variables through GetWiXBurnVariable and SetWiXBurnVariable, so their values live in the engine,
 * not in fields. Page flow works as a small state machine: the next and previous commands move
 * CurrentInstallerPage among the welcome, licence, options and existing-installation pages, and
 * setting InstallationState jumps to the progress, complete, failed or canceled page. Setters
 * raise change notifications for dependent flags so bindings re-query them. When the engine shuts
 * down, a restart is requested only if RestartRequired and DoRestart are both set.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;

using Ixtevo.objectifBootstrapper.Configuration;
using Ixtevo.objectifBootstrapper.Constants;

namespace Ixtevo.objectifBootstrapper
{
    public class MainViewModel : ViewModelBase
    {
        #region private fields
        /// <summary>
        /// Lazily filled by Version from this assembly's file version, then reused.
        /// </summary>
        private Version         _version;
        private ICommand        _cancelCommand;
        private ICommand        _browseDirectoryCommand;
        private ICommand        _nextPageCommand;
        private ICommand        _prevPageCommand;
        /// <summary>
        /// Read by the InstallationState setter to choose between the canceled and failed pages
        /// when installation fails.
        /// </summary>
        private bool            _canceled                   = false;
        private InstallationState _installationState;
        private bool            _licenceAccepted            = false;
        private bool            _restartRequired            = false;
        private bool            _doRestart                  = false;
        private InstallerPage   _currentInstallerPage;
        private String          _installationFailedMessage;
        #endregion

        #region properties
        public InstallationViewModel InstallationViewModel { get; private set; }
        public ProgressViewModel ProgressViewModel { get; private set; }


        /// <summary>
        /// Assigned by the MainView constructor once the window handle exists.
        /// </summary>
        public System.IntPtr ViewWindowHandle { get; set; }
        public BootstrapperApplication  Bootstrapper { get; private set;}
        public Command                  Command { get { return Bootstrapper.Command;} }
        public Engine                   Engine { get { return Bootstrapper.Engine; } }
        /// <summary>
        /// Passed to Engine.Quit when the dispatcher loop ends.
        /// </summary>
        public int                      Result { get; set; }
        public BootstrapperApplicationData BootstrapperApplicationData { get; private set; }

        public InstallationState PreApplyState { get; set; }
        #endregion

        #region constructor
        public MainViewModel(BootstrapperApplication bootstrapper)
        {
            Bootstrapper = bootstrapper;
            // The path is stored as a Burn variable through Engine, so Bootstrapper must already
            // be assigned on the line above.
            BootstrapperApplicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Both child view models must exist before CurrentInstallerPage is set, because its
            // setter calls InstallationViewModel.NotifyInstallEnabled.
            InstallationViewModel = new InstallationViewModel(this);
            ProgressViewModel = new ProgressViewModel(this);
            CurrentInstallerPage = InstallerPage.WelcomePage;
            BootstrapperApplicationData = new Configuration.BootstrapperApplicationData();
            Bootstrapper.Shutdown += ShutDown;
            // These three are computed from Burn variables and have no setters of their own, so
            // they are announced explicitly.
            FirePropertyChanged("SetupDisplayName");
            FirePropertyChanged("WixDialogBackgroundFileName");
            FirePropertyChanged("WixTopBannerFileName");
        }
        #endregion

        #region private methods
        /// <summary>
        /// e.Result is changed only when a restart is both needed and chosen. Otherwise the
        /// engine's value is left as it is.
        /// </summary>
        private void ShutDown(object sender, ShutdownEventArgs e)
        {
            if (RestartRequired && DoRestart)
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Restart;
        }
        #endregion

        #region wix burn related methods
        /// <summary>
        /// Returns null for an unknown variable and returns a blank value unformatted. Otherwise
        /// the engine's FormatString expands bracketed variable references in the stored value, so
        /// a value of the form "[SomeFolder]sub" comes back with the folder resolved.
        /// </summary>
        public string GetWiXBurnVariable(String name)
        {
            if (!Engine.StringVariables.Contains(name))
            {
                return null;
            }
            else
            {
                string tmpValue = Engine.StringVariables[name];
                if (string.IsNullOrWhiteSpace(tmpValue))
                    return tmpValue;
                return Engine.FormatString(tmpValue);
            }
        }

        /// <summary>
        /// Creates the variable if it is absent, otherwise overwrites it.
        /// </summary>
        public void SetWiXBurnVariable(String name, String value)
        {
            Engine.StringVariables[name] = value;
        }
        #endregion


        #region wix burn variables

        public System.Version Version
        {
            get
            {
                if (null == _version)
                {
                    var assembly = Assembly.GetExecutingAssembly();
                    var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                    // The file version string must parse as a Version, for example 1.2.3.4.
                    // Caching it avoids repeating the file lookup on every read.
                    _version = new Version(fileVersionInfo.FileVersion);
                }
                return _version;
            }
        }

        public bool IsSetup64
        {
            // Any non-blank value means true. An absent variable returns null and therefore false.
            get { return !string.IsNullOrWhiteSpace(GetWiXBurnVariable("IsSetup64")); }
        }

        public bool IsWindows64
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public System.Version PEVersion
        {
            // Parsed on every read. An absent variable yields null, which the Version constructor
            // rejects with an exception.
            get { return new System.Version(GetWiXBurnVariable("PEVersion")); }
        }

        public String ShortVersion
        {
            get { return GetWiXBurnVariable("ShortVersion"); }
            set { SetWiXBurnVariable("ShortVersion", value); }
        }

        public String ProductShortName
        {
            get { return GetWiXBurnVariable("ProductShortName"); }
            set { SetWiXBurnVariable("ProductShortName", value); }
        }

        public String WixDialogBackgroundFileName 
        { 
            // Built from ProductShortName, so a short name of ABC gives
            // Resources/WixDialogBackground_ABC.bmp. A null name formats as nothing, giving
            // Resources/WixDialogBackground_.bmp.
            get { return String.Format(@"Resources/WixDialogBackground_{0}.bmp", ProductShortName);} 
        }

        public String WixTopBannerFileName
        {
            get { return String.Format(@"Resources/WixTopBanner_{0}.bmp", ProductShortName); }
        }
        public String SetupLanguageCulture
        {
            get { return GetWiXBurnVariable("SetupLanguageCulture"); }
        }
        public String SetupDisplayName
        {
            get { return GetWiXBurnVariable("SetupDisplayName"); }
            set { SetWiXBurnVariable("SetupDisplayName", value); }
        }
        public String SqlServerPackageKey
        {
            get { return GetWiXBurnVariable("SqlServerPackageKey"); }
            set { SetWiXBurnVariable("SqlServerPackageKey", value); }
        }
        public bool IsSqlServerInstalled
        {
            get { return !string.IsNullOrWhiteSpace(GetWiXBurnVariable("IsSqlServerInstalled")); }
            // true is stored as "1" and false as a blank value, which matches the getter's
            // non-blank test.
            set { SetWiXBurnVariable("IsSqlServerInstalled", value ? "1" : ""); }
        }

        public bool IsCodeMeterInstalled
        {
            get { return !string.IsNullOrWhiteSpace(GetWiXBurnVariable("IsCodeMeterInstalled")); }
            set { SetWiXBurnVariable("IsCodeMeterInstalled", value ? "1" : ""); }
        }
        public bool IsVstoInstalled
        {
            // The Burn variable name is spelled IsVSTOInstalled, which differs in case from the
            // property name.
            get { return !string.IsNullOrWhiteSpace(GetWiXBurnVariable("IsVSTOInstalled")); }
            set { SetWiXBurnVariable("IsVSTOInstalled", value ? "1" : ""); }
        }
        public String TrialCreatorInstallCommandline
        {
            get { return GetWiXBurnVariable("TrialCreatorInstallCommandline"); }
            set { SetWiXBurnVariable("TrialCreatorInstallCommandline", value); }
        }
        
        public String Edition
        {
            get { return GetWiXBurnVariable("Edition"); }
            set { SetWiXBurnVariable("Edition", value); }
        }
        public String SetEditionCommandline
        {
            get { return GetWiXBurnVariable("SetEditionCommandline"); }
            set { SetWiXBurnVariable("SetEditionCommandline", value); }
        }

        public String SampleSystemCreatorInstallCommandline
        {
            get { return GetWiXBurnVariable("SampleSystemCreatorInstallCommandline"); }
            set { SetWiXBurnVariable("SampleSystemCreatorInstallCommandline", value); }
        }

        public String ImportProjectTemplate1Commandline
        {
            get { return GetWiXBurnVariable("ImportProjectTemplate1Commandline"); }
            set { SetWiXBurnVariable("ImportProjectTemplate1Commandline", value); }
        }

        public String ImportProjectTemplate2Commandline
        {
            get { return GetWiXBurnVariable("ImportProjectTemplate2Commandline"); }
            set { SetWiXBurnVariable("ImportProjectTemplate2Commandline", value); }
        }

        public String ImportProjectTemplate3Commandline
        {
            get { return GetWiXBurnVariable("ImportProjectTemplate3Commandline"); }
            set { SetWiXBurnVariable("ImportProjectTemplate3Commandline", value); }
        }

        public String ImportProjectTemplate4Commandline
        {
            get { return GetWiXBurnVariable("ImportProjectTemplate4Commandline"); }
            set { SetWiXBurnVariable("ImportProjectTemplate4Commandline", value); }
        }

        public String ImportProjectTemplate5Commandline
        {
            get { return GetWiXBurnVariable("ImportProjectTemplate5Commandline"); }
            set { SetWiXBurnVariable("ImportProjectTemplate5Commandline", value); }
        }

        public String ImportSampleProject0Commandline
        {
            get { return GetWiXBurnVariable("ImportSampleProject0Commandline"); }
            set { SetWiXBurnVariable("ImportSampleProject0Commandline", value); }
        }

        public String ImportSampleProject1Commandline
        {
            get { return GetWiXBurnVariable("ImportSampleProject1Commandline"); }
            set { SetWiXBurnVariable("ImportSampleProject1Commandline", value); }
        }

        public String ImportSampleProject2Commandline
        {
            get { return GetWiXBurnVariable("ImportSampleProject2Commandline"); }
            set { SetWiXBurnVariable("ImportSampleProject2Commandline", value); }
        }

        public String ImportSampleProject3Commandline
        {
            get { return GetWiXBurnVariable("ImportSampleProject3Commandline"); }
            set { SetWiXBurnVariable("ImportSampleProject3Commandline", value); }
        }

        public String ImportSampleProject4Commandline
        {
            get { return GetWiXBurnVariable("ImportSampleProject4Commandline"); }
            set { SetWiXBurnVariable("ImportSampleProject4Commandline", value); }
        }

        public String ImportSampleProject5Commandline
        {
            get { return GetWiXBurnVariable("ImportSampleProject5Commandline"); }
            set { SetWiXBurnVariable("ImportSampleProject5Commandline", value); }
        }

        public String InstallDirectory
        {
            // The property name differs from the Burn variable it maps to, which is InstallFolder.
            get { return GetWiXBurnVariable("InstallFolder"); }
            set { SetWiXBurnVariable("InstallFolder", value); }
        }

        /// <summary>
        /// Set once in the constructor to the directory of the executing assembly. MainView reads
        /// it to locate License.rtf.
        /// </summary>
        public String BootstrapperApplicationPath
        {
            get { return GetWiXBurnVariable("BootstrapperApplicationPath"); }
            set { SetWiXBurnVariable("BootstrapperApplicationPath", value); }
        }

        public String GetTempFolder()
        {
            // Used by LogFilePath as the fallback when no bundle log is set.
            return GetWiXBurnVariable("TempFolder");
        }

        public String GetBundleLogFile()
        {
            return GetWiXBurnVariable("WixBundleLog");
        }

        public String SampleSystemInstallName
        {
            get { return GetWiXBurnVariable("SampleSystemInstallName"); }
            set { SetWiXBurnVariable("SampleSystemInstallName", value); }
        }

        public String SampleSystemTemplateFile
        {
            get { return GetWiXBurnVariable("SampleSystemTemplateFile"); }
            set { SetWiXBurnVariable("SampleSystemTemplateFile", value); }
        }

        public String SampleSystemTemplateRelativePath
        {
            get { return GetWiXBurnVariable("SampleSystemTemplateRelativePath"); }
            set { SetWiXBurnVariable("SampleSystemTemplateRelativePath", value); }
        }

        public String SampleProjectsPath
        {
            get { return GetWiXBurnVariable("SampleProjectsPath"); }
            set { SetWiXBurnVariable("SampleProjectsPath", value); }
        }

        public String ProjectTemplate1File
        {
            get { return GetWiXBurnVariable("ProjectTemplate1File"); }
            set { SetWiXBurnVariable("ProjectTemplate1File", value); }
        }

        public String ProjectTemplate2File
        {
            get { return GetWiXBurnVariable("ProjectTemplate2File"); }
            set { SetWiXBurnVariable("ProjectTemplate2File", value); }
        }

        public String ProjectTemplate3File
        {
            get { return GetWiXBurnVariable("ProjectTemplate3File"); }
            set { SetWiXBurnVariable("ProjectTemplate3File", value); }
        }

        public String ProjectTemplate4File
        {
            get { return GetWiXBurnVariable("ProjectTemplate4File"); }
            set { SetWiXBurnVariable("ProjectTemplate4File", value); }
        }

        public String ProjectTemplate5File
        {
            get { return GetWiXBurnVariable("ProjectTemplate5File"); }
            set { SetWiXBurnVariable("ProjectTemplate5File", value); }
        }

        public String SampleProject0File
        {
            get { return GetWiXBurnVariable("SampleProject0File"); }
            set { SetWiXBurnVariable("SampleProject0File", value); }
        }

        public String SampleProject1File
        {
            get { return GetWiXBurnVariable("SampleProject1File"); }
            set { SetWiXBurnVariable("SampleProject1File", value); }
        }

        public String SampleProject2File
        {
            get { return GetWiXBurnVariable("SampleProject2File"); }
            set { SetWiXBurnVariable("SampleProject2File", value); }
        }

        public String SampleProject3File
        {
            get { return GetWiXBurnVariable("SampleProject3File"); }
            set { SetWiXBurnVariable("SampleProject3File", value); }
        }

        public String SampleProject4File
        {
            get { return GetWiXBurnVariable("SampleProject4File"); }
            set { SetWiXBurnVariable("SampleProject4File", value); }
        }

        public String SampleProject5File
        {
            get { return GetWiXBurnVariable("SampleProject5File"); }
            set { SetWiXBurnVariable("SampleProject5File", value); }
        }
        
        #endregion

        #region commands
        /// <summary>
        /// Lazily created. After the user confirms, cancelling during Applying only raises the
        /// Canceled flag and leaves the window open. In any other state the window is closed, and
        /// MainView.OnClosing still refuses to close if the state is Initializing.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(delegate(object param)
                    {
                        // Locks the same monitor as BrowseDirectoryCommand, so the two actions
                        // never run their bodies at the same time.
                        lock (this)
                        {
                            var message = string.Format(GetLocalizedString("Message_Cancel"), SetupDisplayName);
                            var title = string.Format(GetLocalizedString("Installation_Title"), SetupDisplayName);
                            if (MessageBoxResult.Yes == MessageBox.Show(MtBootstrapperApplication.View, message, title, MessageBoxButton.YesNo, MessageBoxImage.Hand))
                            {
                                if (InstallationState == InstallationState.Applying)
                                    Canceled = true;
                                else
                                    MtBootstrapperApplication.View.Close();
                            }
                        }
                    }, delegate(object param)
                    {
                        // Cancel is disabled once InstallationViewModel reports that completion is
                        // enabled.
                        return !InstallationViewModel.CompleteEnabled;
                    });
                }
                return _cancelCommand;
            }
        }

        public ICommand NextPageCommand
        {
            get
            {
                if (_nextPageCommand == null)
                {
                    // The options page has no forward transition, so executing the command there
                    // does nothing.
                    _nextPageCommand = new RelayCommand(delegate(object param)
                    {
                        // The Welcome page leads to the licence page in install mode, and to the
                        // existing-installation page otherwise.
                        if (CurrentInstallerPage == InstallerPage.WelcomePage && IsInstallationMode)
                            CurrentInstallerPage = InstallerPage.LicencePage;
                        else if (CurrentInstallerPage == InstallerPage.WelcomePage)
                            CurrentInstallerPage = InstallerPage.ExistingInstallationPage;
                        else if (CurrentInstallerPage == InstallerPage.LicencePage)
                            CurrentInstallerPage = InstallerPage.OptionsPage;
                    }, delegate(object param)
                    {
                        // && binds tighter than ||, so this is the Welcome page, or the licence
                        // page with the licence accepted.
                        return 
                            CurrentInstallerPage == InstallerPage.WelcomePage
                            || CurrentInstallerPage == InstallerPage.LicencePage && LicenceAccepted;
                    });
                }
                    return _nextPageCommand;
            }
        }
        /// <summary>
        /// Exposes CanExecute as a bindable bool. Its change notifications come from the setters of
        /// CurrentInstallerPage, InstallationState and LicenceAccepted.
        /// </summary>
        public bool NextPageEnabled { get { return NextPageCommand.CanExecute(this); } }
        /// <summary>
        /// Visible on the same two pages from which the next command can move forward.
        /// </summary>
        public bool NextPageVisible { get { return CurrentInstallerPage == InstallerPage.WelcomePage || CurrentInstallerPage == InstallerPage.LicencePage; } }

        public ICommand PrevPageCommand
        {
            get
            {
                if (_prevPageCommand == null)
                {
                    _prevPageCommand = new RelayCommand(delegate(object param)
                    {
                        // The options page steps back to the licence page. The licence and
                        // existing-installation pages return to the welcome page.
                        if (CurrentInstallerPage == InstallerPage.LicencePage || CurrentInstallerPage == InstallerPage.ExistingInstallationPage)
                            CurrentInstallerPage = InstallerPage.WelcomePage;
                        else if (CurrentInstallerPage == InstallerPage.OptionsPage)
                            CurrentInstallerPage = InstallerPage.LicencePage;
                            
                    }, delegate(object param)
                    {
                        // Going back is allowed from the licence, options and
                        // existing-installation pages.
                        return 
                            CurrentInstallerPage == InstallerPage.LicencePage
                            || CurrentInstallerPage == InstallerPage.OptionsPage
                            || CurrentInstallerPage == InstallerPage.ExistingInstallationPage;
                    });
                }
                    return _prevPageCommand;
            }
        }
        public bool PrevPageEnabled { get { return PrevPageCommand.CanExecute(this); } }

        
        public ICommand BrowseDirectoryCommand
        {
            get
            {
                if (_browseDirectoryCommand == null)
                {
                    _browseDirectoryCommand = new RelayCommand(delegate(object param)
                    {
                        lock (this)
                        {
                            // The dialog opens at the current install folder. Its result is not
                            // checked: whatever SelectedPath holds afterwards is written back to
                            // the InstallFolder variable.
                            var dlg = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = InstallDirectory };
                            dlg.ShowDialog();
                            InstallDirectory = dlg.SelectedPath;
                        }
                    }, delegate(object param)
                    {
                        return true;
                    });
                }
                return _browseDirectoryCommand;
            }
        }

        #endregion




        /// <summary>
        /// Refreshed from the InstallationState setter, which raises CancelEnabled on every state
        /// change.
        /// </summary>
        public bool CancelEnabled { get { return CancelCommand.CanExecute(this); } }
        public bool Canceled
        {
            get { return _canceled; }
            set
            {
                // The equality check prevents repeated notifications when the same value is
                // assigned.
                if (_canceled != value)
                {
                    _canceled = value;
                    FirePropertyChanged("Canceled");
                }
            }
        }

        #region Planning
        private LaunchAction        _plannedAction;
        /// <summary>
        /// Set by MtBootstrapperApplication.Plan before the engine plans, so IsInstalling and
        /// IsUninstalling are current while planning runs.
        /// </summary>
        public LaunchAction PlannedAction
        {
            get { return _plannedAction; }
            set
            {
                if(_plannedAction != value)
                {
                    _plannedAction = value;
                    FirePropertyChanged("PlannedAction");
                    FirePropertyChanged("IsUninstalling");
                    FirePropertyChanged("IsInstalling");
                }
            }
        }
        #endregion

        #region Installation State / BAL State
        /// <summary>
        /// States without a mapped page, such as DetectedAbsent, leave the current page unchanged.
        /// Every change still raises all dependent flags.
        /// </summary>
        public InstallationState InstallationState
        {
            get { return _installationState; }
            set
            {
                if (_installationState != value)
                {
                    _installationState = value;

                    // Canceled must already be true when Failed arrives for the canceled page to
                    // be chosen. For example, Failed after the user confirmed cancel shows the
                    // canceled page, while Failed without it shows the failed page.
                    if (_installationState == InstallationState.Applied)
                        this.CurrentInstallerPage = InstallerPage.InstallationCompletePage;
                    else if(_installationState == InstallationState.ExistingDbNotCompatible)
                        this.CurrentInstallerPage = InstallerPage.InstallationCanceledPage;
                    else if (_installationState == InstallationState.Failed && Canceled)
                        this.CurrentInstallerPage = InstallerPage.InstallationCanceledPage;
                    else if (_installationState == InstallationState.Failed && !Canceled)
                        this.CurrentInstallerPage = InstallerPage.InstallationFailedPage;
                    else if (_installationState == InstallationState.Applying)
                        this.CurrentInstallerPage = InstallerPage.ProgressPage;

                    FirePropertyChanged("InstallationState");
                    FirePropertyChanged("CancelEnabled");
                    // The install and complete flags are computed in InstallationViewModel, so
                    // they are refreshed through its notify methods.
                    InstallationViewModel.NotifyInstallEnabled();
                    InstallationViewModel.NotifyCompleteEnabled();
                    FirePropertyChanged("PrevPageEnabled");
                    FirePropertyChanged("NextPageEnabled");
                    FirePropertyChanged("NextPageVisible");
                    FirePropertyChanged("IsInstallationMode");
                    FirePropertyChanged("IsRepairUninstallMode");
                }
            }
        }

        /// <summary>
        /// Install mode means detection found the product absent, and repair or uninstall mode
        /// means it was found present. Any other state counts as neither.
        /// </summary>
        public bool IsInstallationMode { get { return this.InstallationState == InstallationState.DetectedAbsent; } }
        public bool IsRepairUninstallMode { get { return this.InstallationState == InstallationState.DetectedPresent; } }

        #endregion

        public bool IsUninstalling { get { return PlannedAction == LaunchAction.Uninstall; } }
        /// <summary>
        /// True for every action other than Uninstall, including the default value before any plan
        /// is made.
        /// </summary>
        public bool IsInstalling { get { return PlannedAction != LaunchAction.Uninstall; } }

        public bool LicenceAccepted
        {
            get { return _licenceAccepted; }
            set
            {
                if (_licenceAccepted != value)
                {
                    _licenceAccepted = value;
                    FirePropertyChanged("LicenceAccepted");
                    FirePropertyChanged("PrevPageEnabled");
                    FirePropertyChanged("NextPageEnabled");
                    FirePropertyChanged("NextPageVisible");
                }
            }
        }
        
        /// <summary>
        /// Reads the user-level TEMP entry, not the current process environment. The result can be
        /// null if that entry is missing.
        /// </summary>
        public string TempDirPath { get { return System.Environment.GetEnvironmentVariable("temp", EnvironmentVariableTarget.User); } }

        public bool RestartRequired
        {
            get { return _restartRequired; }
            set
            {
                if (_restartRequired != value)
                {
                    _restartRequired = value;
                    FirePropertyChanged("RestartRequired");
                }
            }
        }

        public bool DoRestart
        {
            get { return _doRestart; }
            set
            {
                if (_doRestart != value)
                {
                    _doRestart = value;
                    FirePropertyChanged("DoRestart");
                }
            }
        }

        /// <summary>
        /// Changing the page re-raises the navigation flags and the install-enabled flag. Assigning
        /// the current page again raises nothing.
        /// </summary>
        public InstallerPage CurrentInstallerPage
        {
            get
            {
                return _currentInstallerPage;
            }
            set
            {
                if (_currentInstallerPage != value)
                {
                    _currentInstallerPage = value;
                    InstallationViewModel.NotifyInstallEnabled();
                    FirePropertyChanged("PrevPageEnabled");
                    FirePropertyChanged("NextPageEnabled");
                    FirePropertyChanged("NextPageVisible");
                    FirePropertyChanged("CurrentInstallerPage");
                }
            }
        }

        public String GetLocalizedString(string resourceName)
        {
            // Builds a CultureInfo from the SetupLanguageCulture variable on each call, so lookups
            // follow that variable rather than the thread culture. ResourceManager falls back to
            // the neutral resources when the culture has no entry.
            return Ixtevo.objectifBootstrapper.Properties.Resources.ResourceManager.GetString(resourceName, new System.Globalization.CultureInfo(SetupLanguageCulture));
        }

        public String InstallationFailedMessage
        {
            get { return _installationFailedMessage; }
            set
            {
                if (_installationFailedMessage != value)
                {
                    _installationFailedMessage = value;
                    FirePropertyChanged("InstallationFailedMessage");
                }
            }
        }

        /// <summary>
        /// Prefers the bundle log variable, falling back to TempFolder when that is blank.
        /// </summary>
        public string LogFilePath
        {
            get
            {
                // Null or whitespace both trigger the fallback below.
                var logPath = GetBundleLogFile();
                if (string.IsNullOrWhiteSpace(logPath))
                    logPath = GetTempFolder();
                return logPath;
            }
        }
    }
}
