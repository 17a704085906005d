/*
 * Drives a bundle installer's interface through the bootstrapper engine's detect, plan and apply
 * phases. It turns engine events into installation states stored on the main view model and offers
 * install, repair, uninstall, retry and close commands whose availability follows those states.
 * Detection compares setup and OS bitness and probes the registry for prerequisites; when
 * detection completes it plans on its own for uninstall or non-full display, and otherwise waits
 * for a command. A successful plan saves the pre-apply state and starts Apply. At apply start a
 * compatible local SQL Server instance is chosen and service manager command lines are built from
 * it; during apply, errors may be shown as dialogs and download sources are retried per package.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace Ixtevo.objectifBootstrapper
{
	/// <summary>
	/// Exposes methods for installing, modifying, repairing, and uninstalling the Burn bundle within the user interface.
	/// </summary>
	public class InstallationViewModel : ViewModelBase
	{
		#region members

		/// <summary>
		/// Holds the shared installation state (InstallationState, PreApplyState, LicenceAccepted
		/// and others); every state change in this class is written here, and the enabled
		/// properties below are computed from it.
		/// </summary>
		readonly MainViewModel _mainViewModel;

		/// <summary>
		/// Dictionary to keep track of the number of times the bootstrapper tries to download each package
		/// </summary>
		readonly Dictionary<string, int> _downloadRetries;

		/// <summary>
		/// Set to true by DetectedRelatedBundle and read by DetectComplete to switch the state to
		/// DetectedNewer; nothing in this class sets it back to false.
		/// </summary>
		bool _downgrade;
		ICommand _installCommand;
		ICommand _repairCommand;
		ICommand _uninstallCommand;
		ICommand _tryAgainCommand;
		ICommand _completeCommand;
		string _message;

		#endregion

		#region Konstruktor

		/// <summary>
		/// Creates a new instance of the InstallationViewModel
		/// </summary>
		/// <param name="mainViewModel">The mainView model</param>
		public InstallationViewModel(MainViewModel mainViewModel)
		{
			_mainViewModel = mainViewModel;
			_downloadRetries = new Dictionary<string, int>();
			// The Enabled properties hold no state of their own, so bindings only refresh when
			// MainViewModelPropertyChanged re-raises them after the main model changes.
			_mainViewModel.PropertyChanged += MainViewModelPropertyChanged;

			// The engine raises these in phase order: detect (begin, related bundle, complete),
			// then plan (package begin, complete), then apply (begin, package execution, errors,
			// source resolution, complete). Each handler depends on state left by the earlier
			// ones.
			_mainViewModel.Bootstrapper.DetectBegin += DetectBegin;
			_mainViewModel.Bootstrapper.DetectRelatedBundle += DetectedRelatedBundle;
			_mainViewModel.Bootstrapper.DetectComplete += DetectComplete;
			_mainViewModel.Bootstrapper.PlanPackageBegin += PlanPackageBegin;
			_mainViewModel.Bootstrapper.PlanComplete += PlanComplete;
			_mainViewModel.Bootstrapper.ApplyBegin += ApplyBegin;
			_mainViewModel.Bootstrapper.ExecutePackageBegin += ExecutePackageBegin;
			_mainViewModel.Bootstrapper.ExecutePackageComplete += ExecutePackageComplete;
			_mainViewModel.Bootstrapper.Error += ExecuteError;
			_mainViewModel.Bootstrapper.ResolveSource += ResolveSource;
			_mainViewModel.Bootstrapper.ApplyComplete += ApplyComplete;
		}

		/// <summary>
		/// Only InstallationState and LicenceAccepted feed the computed properties, so other
		/// property names are ignored; Title is raised too, although it is not declared in this
		/// class.
		/// </summary>
		private void MainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "InstallationState" || e.PropertyName == "LicenceAccepted")
			{
				FirePropertyChanged("Title");
				FirePropertyChanged("CompleteEnabled");
				FirePropertyChanged("RepairEnabled");
				FirePropertyChanged("InstallEnabled");
				FirePropertyChanged("TryAgainEnabled");
				FirePropertyChanged("UninstallEnabled");
			}
		}

		#endregion

		#region Eigenschaften

		/// <summary>
		/// Name version
		/// </summary>
		public string Version => $"v{MtBootstrapperApplication.MainViewModel.Version}";

		/// <summary>
		/// Gets or sets the message to be displayed to the user.
		/// </summary>
		public string Message
		{
			get
			{
				return _message;
			}
			set
			{
				// Equal values raise no PropertyChanged, so setting the same error message twice
				// does not refresh the binding.
				if (_message != value)
				{
					_message = value;
					FirePropertyChanged("Message");
				}
			}
		}

		/// <summary>
		/// Determines whether a downgrade is occuring.
		/// </summary>
		public bool Downgrade
		{
			get
			{
				return _downgrade;
			}
			set
			{
				if (_downgrade != value)
				{
					_downgrade = value;
					FirePropertyChanged("Downgrade");
				}
			}
		}

		#region Kommandos

		/// <summary>
		/// Gets an System.Windows.Input.ICommand that will cause the bootstrapper to install the bundle.
		/// </summary>
		public ICommand InstallCommand
		{
			get
			{
				if (_installCommand == null)
				{

					// Install is offered only when detection found nothing installed, the licence
					// is accepted, and the user has moved past the choices and licence pages. A
					// DetectedNewer state from a downgrade therefore keeps this disabled.
					_installCommand = new RelayCommand(
						param => MtBootstrapperApplication.Plan(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install)
						, param => _mainViewModel.InstallationState == Constants.InstallationState.DetectedAbsent
								&& _mainViewModel.LicenceAccepted
							&& _mainViewModel.CurrentInstallerPage != Constants.InstallerPage.Choices
							&& _mainViewModel.CurrentInstallerPage != Constants.InstallerPage.LicencePage);
				}

				return _installCommand;
			}
		}

		/// <summary>
		/// Gets a value that indicates if the installation can be performed.
		/// </summary>
		public bool InstallEnabled => InstallCommand.CanExecute(this);

		/// <summary>
		/// Gets an System.Windows.Input.ICommand that will cause a bootstrapper to repair a corrupted the bundle.
		/// </summary>
		public ICommand RepairCommand
		{
			get
			{
				if (_repairCommand == null)
				{
					// Repair and uninstall both require DetectedPresent, which DetectBegin sets
					// when the engine reports the bundle as installed.
					_repairCommand = new RelayCommand(param => MtBootstrapperApplication.Plan(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair)
						, param => _mainViewModel.InstallationState == Constants.InstallationState.DetectedPresent);
				}
				return _repairCommand;
			}
		}

		/// <summary>
		/// Gets a value that indicates if the repair can be performed.
		/// </summary>
		public bool RepairEnabled => RepairCommand.CanExecute(this);

		/// <summary>
		/// Gets a value that indicates if the installation can be completed.
		/// </summary>
		public bool CompleteEnabled => _mainViewModel.InstallationState == Constants.InstallationState.Applied ||
										_mainViewModel.InstallationState == Constants.InstallationState.Failed;

		/// <summary>
		/// Gets an System.Windows.Input.ICommand that will cause an installation to complete once the task is done.
		/// </summary>
		public ICommand CompleteCommand
		{
			get
			{
				if (_completeCommand == null)
				{
					// Has no can-execute predicate; the button's availability is exposed
					// separately through CompleteEnabled, which is true only after Applied or
					// Failed.
					_completeCommand = new RelayCommand(param => MtBootstrapperApplication.View.Close());
				}
				return _completeCommand;
			}
		}

		/// <summary>
		/// Gets an System.Windows.Input.ICommand that will cause a bootstrapper to remove an existing instance from the system.
		/// </summary>
		public ICommand UninstallCommand
		{
			get
			{
				if (_uninstallCommand == null)
				{
					_uninstallCommand = new RelayCommand(param => MtBootstrapperApplication.Plan(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall)
						, param => _mainViewModel.InstallationState == Constants.InstallationState.DetectedPresent);
				}
				return _uninstallCommand;
			}
		}

		/// <summary>
		/// Gets a value that indicates if an uninstall operation is available.
		/// </summary>
		public bool UninstallEnabled => UninstallCommand.CanExecute(this);

		/// <summary>
		/// Gets the System.Windows.Input.ICommand that attempts to continue an operation after failure.
		/// </summary>
		public ICommand TryAgainCommand
		{
			get
			{
				if (_tryAgainCommand == null)
				{
					// Re-plans with whatever PlannedAction holds at click time; DetectBegin resets
					// that to Unknown on the detect path that passes the bitness checks.
					_tryAgainCommand = new RelayCommand(param => MtBootstrapperApplication.Plan(MtBootstrapperApplication.MainViewModel.PlannedAction)
						, param => _mainViewModel.InstallationState == Constants.InstallationState.Failed);
				}
				return _tryAgainCommand;
			}
		}

		/// <summary>
		/// Gets a value that indicates if the last attempted operation can be reattempted.
		/// </summary>
		public bool TryAgainEnabled => TryAgainCommand.CanExecute(this);

		#endregion

		#endregion

		#region Methoden

		/// <summary>
		/// Raises PropertyChanged for Install Button depends on selected type and validation checks
		/// </summary>
		public void NotifyInstallEnabled()
		{
			FirePropertyChanged("InstallEnabled");
		}

		/// <summary>
		/// Raises PropertyChanged for Complete Button depends on selected type and validation checks
		/// </summary>
		public void NotifyCompleteEnabled()
		{
			FirePropertyChanged("CompleteEnabled");
		}

		void DetectBegin(object sender, DetectBeginEventArgs e)
		{
			// The first state comes from the engine's installed flag, and a bitness mismatch below
			// overwrites it with Failed, so the mismatch wins.
			_mainViewModel.InstallationState = e.Installed ? Constants.InstallationState.DetectedPresent : Constants.InstallationState.DetectedAbsent;

			// A 64-bit setup on 32-bit Windows and a 32-bit setup on 64-bit Windows each fail with
			// their own localized message. Only matching bitness goes on to the prerequisite
			// probes.
			if (_mainViewModel.IsSetup64 && !_mainViewModel.IsWindows64)
			{
				_mainViewModel.InstallationFailedMessage = _mainViewModel.GetLocalizedString("Installation_Error_Setup64OnWindows32");
				_mainViewModel.InstallationState = Constants.InstallationState.Failed;
			}
			else if (!_mainViewModel.IsSetup64 && _mainViewModel.IsWindows64)
			{
				_mainViewModel.InstallationFailedMessage = _mainViewModel.GetLocalizedString("Installation_Error_Setup32OnWindows64");
				_mainViewModel.InstallationState = Constants.InstallationState.Failed;
			}
			else
			{
				MtBootstrapperApplication.MainViewModel.PlannedAction = LaunchAction.Unknown;
				MtBootstrapperApplication.MainViewModel.ShortVersion = $"{MtBootstrapperApplication.MainViewModel.PEVersion.Major}.{MtBootstrapperApplication.MainViewModel.PEVersion.Minor}";
				// Each probe result is stored on the main view model; ApplyBegin later reads
				// IsSqlServerInstalled to decide whether to search for a usable instance.
				MtBootstrapperApplication.MainViewModel.IsSqlServerInstalled = IsSqlServerInstalled();
				MtBootstrapperApplication.MainViewModel.IsVstoInstalled = IsVstoInstalled();
				MtBootstrapperApplication.MainViewModel.IsCodeMeterInstalled = IsCodeMeterInstalled();
			}
		}

		bool IsCodeMeterInstalled()
		{
			try
			{
				// The 64-bit registry view is checked first and the 32-bit view only if that finds
				// nothing. Any exception, such as a denied key, makes the whole probe report
				// false.
				var localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				if (IsCodeMeterInstalled(localMachine64))
					return true;
				var localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				return IsCodeMeterInstalled(localMachine32);
			}
			catch (Exception)
			{
				return false;
			}
		}

		bool IsCodeMeterInstalled(RegistryKey localMachineRegistry)
		{
			const string codeMeterServerKey = @"SOFTWARE\WIBU-SYSTEMS\CodeMeter\Server\CurrentVersion";
			//Active detection
			var codeMeterServer = localMachineRegistry.OpenSubKey(codeMeterServerKey);
			if (codeMeterServer != null)
			{
				// Only a non-empty string value counts; a value of another type becomes null
				// through the as-cast and the probe returns false.
				var val = codeMeterServer.GetValue("ExePath", null) as string;
				if (!string.IsNullOrEmpty(val))
					return true;
			}
			return false;
		}

		bool IsVstoInstalled()
		{
			try
			{
				var localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				if (IsVstoInstalled(localMachine64))
					return true;
				var localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				return IsVstoInstalled(localMachine32);
			}
			catch (Exception)
			{
				return false;
			}
		}

		bool IsVstoInstalled(RegistryKey localMachineRegistry)
		{
			const string vstoKey = @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4";
			const string vstoRKey = @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4R";
			//Active detection
			var vsto = localMachineRegistry.OpenSubKey(vstoKey);
			var vstoR = localMachineRegistry.OpenSubKey(vstoRKey);
			// Both keys must exist and both values must print as "1"; a registry DWORD of 1
			// satisfies this through ToString. A missing key or value, or any other value, gives
			// false.
			if (vsto == null || vstoR == null)
				return false;
			var installValue = vsto.GetValue("Install", null);
			if (installValue == null || installValue.ToString() != "1")
				return false;
			var clr40FeatureValue = vstoR.GetValue("VSTORFeature_CLR40", null);
			if (clr40FeatureValue == null || clr40FeatureValue.ToString() != "1")
				return false;
			return true;
		}

		bool IsSqlServerInstalled()
		{
			try
			{
				var localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				if (IsSqlServerInstalled(localMachine64))
					return true;
				var localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				return IsSqlServerInstalled(localMachine32);
			}
			catch (Exception)
			{
				return false;
			}
		}

		bool IsSqlServerInstalled(RegistryKey localMachineRegistry)
		{
			const string sqlServerKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";
			//Active detection
			var sqlServer = localMachineRegistry.OpenSubKey(sqlServerKey);
			if (sqlServer != null)
			{
				// Only the presence of the value is tested, so even an empty instance list counts
				// as installed here. The instance list itself is read later by
				// TryGetInstalledSqlServerInstancesByRegistry.
				var val = sqlServer.GetValue("InstalledInstances", null);
				if (val != null)
					return true;
			}
			return false;

		}

		void DetectedRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
		{
			// Only a downgrade relation is recorded; other related-bundle operations leave
			// Downgrade unchanged.
			if (e.Operation == RelatedOperation.Downgrade)
			{
				Downgrade = true;
			}
		}

		void DetectComplete(object sender, DetectCompleteEventArgs e)
		{
			//Silent uninstall
			if (LaunchAction.Uninstall == MtBootstrapperApplication.MainViewModel.Command.Action)
			{
				// Uninstall from the command line is planned before the detect status is checked,
				// so it runs even when detection failed.
				MtBootstrapperApplication.MainViewModel.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for uninstall");
				MtBootstrapperApplication.Plan(LaunchAction.Uninstall);
			}
			else if (Constants.HResult.Succeeded(e.Status))
			{
				// DetectedNewer replaces the present or absent state, which disables install,
				// repair and uninstall, since each requires a different state.
				if (Downgrade)
				{
					_mainViewModel.InstallationState = Constants.InstallationState.DetectedNewer;
				}

				// Layout runs do nothing here, and with full display nothing is planned either;
				// the user then starts work through the commands.
				if (LaunchAction.Layout == MtBootstrapperApplication.MainViewModel.Command.Action)
				{
				}
				else if (Display.Full != MtBootstrapperApplication.MainViewModel.Command.Display)
				{
					// For passive or silent display the action from the command line is planned
					// right away, with no user input.
					MtBootstrapperApplication.MainViewModel.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
					MtBootstrapperApplication.Plan(MtBootstrapperApplication.MainViewModel.Command.Action);
				}
			}
			else
			{
				// A failed detect status blocks every command except Complete and TryAgain, both
				// of which accept Failed.
				_mainViewModel.InstallationState = Constants.InstallationState.Failed;
			}
		}

		void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
		{
			// Skip planning the .NET package if its already installed. We don't
			// want to burn time verifying that it its repair-ability which WiX will do
			// even if we request caching.
			if (MtBootstrapperApplication.MainViewModel.Engine.StringVariables.Contains("MbaNetfxPackageId") &&
				e.PackageId.Equals(MtBootstrapperApplication.MainViewModel.Engine.StringVariables["MbaNetfxPackageId"], StringComparison.Ordinal))
			{
				// Setting RequestState.None removes that package from the plan; the engine
				// variable must exist and match with ordinal, case-sensitive comparison.
				e.State = RequestState.None;
			}
		}

		void PlanComplete(object sender, PlanCompleteEventArgs e)
		{
			if (Constants.HResult.Succeeded(e.Status))
			{
				// The state is saved before it becomes Applying, so ExecuteError can restore it on
				// a cancelled elevation and ApplyComplete can tell whether apply changed anything.
				_mainViewModel.PreApplyState = _mainViewModel.InstallationState;
				_mainViewModel.InstallationState = Constants.InstallationState.Applying;

				// The view's window handle is handed to Apply as the parent window for the engine.
				MtBootstrapperApplication.MainViewModel.Engine.Apply(_mainViewModel.ViewWindowHandle);
			}
			else
			{
				_mainViewModel.InstallationState = Constants.InstallationState.Failed;
			}
		}

		void ApplyBegin(object sender, ApplyBeginEventArgs e)
		{
			// Reset the retry counter
			_downloadRetries.Clear();

			// Stays empty when SQL Server is absent or the action is not Install; SetCommandLines
			// then falls back to "localhost".
			var sqlServerDatasource = string.Empty;

			if(MtBootstrapperApplication.MainViewModel.IsSqlServerInstalled && (MtBootstrapperApplication.MainViewModel.PlannedAction == LaunchAction.Install))
			{
				// Reversing makes the last instance listed in the registry the first one tried.
				// For example, ["PC1", "PC1\SQLEXPRESS"] is tried as "PC1\SQLEXPRESS" first.
				var localSqlDatasources = FindLocalSqlServer().Reverse();
				// The first instance that passes both checks wins. FILESTREAM is checked first,
				// and the version check runs only when that passes, so a failing instance costs
				// one connection rather than two.
				sqlServerDatasource = localSqlDatasources.FirstOrDefault(localServer => IsFilestreamEnabled(localServer) && IsSqlServerVersionCompatible(localServer));
				if (string.IsNullOrEmpty(sqlServerDatasource))
				{
					MtBootstrapperApplication.MainViewModel.Engine.Log(LogLevel.Error, "No compatible SQL Server instance was found with Filestreams enabled. Please enable Filestream for a compatible SQL server version via the SQL Management Console and restart the SQL Server instance.");
					// The state is set before cancelling so the interface can show this distinct
					// reason instead of a generic failure.
					_mainViewModel.InstallationState = Constants.InstallationState.ExistingDbNotCompatible;

					// Cancelling through e.Result stops apply; ApplyComplete then records the
					// failed status.
					e.Result = Result.Cancel;

					// Dispatcher.Invoke runs the modal message box on the view's dispatcher and
					// blocks this handler until the user dismisses it.
					MtBootstrapperApplication.View.Dispatcher.Invoke(() =>
					{
						var caption = string.Format(_mainViewModel.GetLocalizedString("Installation_Title"), _mainViewModel.SetupDisplayName);
						var messageText = _mainViewModel.GetLocalizedString("Hint_ActivateFileStreamOnExistingSqlServerInstance");
						MessageBox.Show(MtBootstrapperApplication.View, messageText, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
					});
					// Returning here leaves the command lines unset for the cancelled run.
					return;
				}
			}

			// Every non-cancelled apply rebuilds the command lines; ExecutePackageComplete may
			// rebuild them again once the SQL Server package has run.
			SetCommandLines(sqlServerDatasource);
		}

		void SetCommandLines(string datasource)
		{
			var shortVersionAttribute = $"{MtBootstrapperApplication.MainViewModel.PEVersion.Major}.{MtBootstrapperApplication.MainViewModel.PEVersion.Minor}";
			// For example, an InstallDirectory of C:\App and version 5.2 give
			// C:\App\Server\5.2\ServiceManager.exe; each path is wrapped in single quotes inside
			// the command strings.
			var serviceManagerPath = $@"{MtBootstrapperApplication.MainViewModel.InstallDirectory}\Server\{shortVersionAttribute}\ServiceManager.exe";
			MtBootstrapperApplication.MainViewModel.TrialCreatorInstallCommandline = $@"'{serviceManagerPath}' /activateTrialEdition";

			MtBootstrapperApplication.MainViewModel.SetEditionCommandline = $@"'{serviceManagerPath}' /setEdition -Edition:'{MtBootstrapperApplication.MainViewModel.Edition}'";

			var sampleSystemTemplateFile = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.SampleSystemTemplateFile}";

			// An empty or null datasource becomes "localhost", so the sample-system command always
			// has a DataSource argument.
			if(string.IsNullOrEmpty(datasource))
				datasource = "localhost";

			// Spaces become underscores, for example "Demo System" becomes "Demo_System", so the
			// name stays one token in the command line.
			var sampleSystemName = MtBootstrapperApplication.MainViewModel.SampleSystemInstallName.Replace(' ', '_');
			MtBootstrapperApplication.MainViewModel.SampleSystemCreatorInstallCommandline = $@"'{serviceManagerPath}' /create '{sampleSystemName}' -DataSource:'{datasource}' -DataBaseTemplate:'{sampleSystemTemplateFile}' -Autostart:true -PublishToLocalWebService:true";

			// Import commands are built only when a sample projects path is set, and each one only
			// when its file property is non-empty. Skipped entries keep whatever value they had on
			// the main view model, because they are not cleared here.
			if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.SampleProjectsPath))
			{
				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.ProjectTemplate1File))
				{
					var projectTemplate1File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.ProjectTemplate1File}";
					// Template imports use ProjectKind TemplateProject; the sample imports below
					// use Tutorial and also pass MoveProjectToPresent.
					MtBootstrapperApplication.MainViewModel.ImportProjectTemplate1Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{projectTemplate1File}' -ProjectKind:'TemplateProject'";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.ProjectTemplate2File))
				{
					var projectTemplate2File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.ProjectTemplate2File}";
					MtBootstrapperApplication.MainViewModel.ImportProjectTemplate2Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{projectTemplate2File}' -ProjectKind:'TemplateProject'";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.ProjectTemplate3File))
				{
					var projectTemplate3File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.ProjectTemplate3File}";
					MtBootstrapperApplication.MainViewModel.ImportProjectTemplate3Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{projectTemplate3File}' -ProjectKind:'TemplateProject'";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.ProjectTemplate4File))
				{
					var projectTemplate4File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.ProjectTemplate4File}";
					MtBootstrapperApplication.MainViewModel.ImportProjectTemplate4Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{projectTemplate4File}' -ProjectKind:'TemplateProject'";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.ProjectTemplate5File))
				{
					var projectTemplate5File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.ProjectTemplate5File}";
					MtBootstrapperApplication.MainViewModel.ImportProjectTemplate5Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{projectTemplate5File}' -ProjectKind:'TemplateProject'";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.SampleProject0File))
				{
					var sampleProject0File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.SampleProject0File}";
					MtBootstrapperApplication.MainViewModel.ImportSampleProject0Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{sampleProject0File}' -ProjectKind:'Tutorial' -MoveProjectToPresent:true";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.SampleProject1File))
				{
					var sampleProject1File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.SampleProject1File}";
					MtBootstrapperApplication.MainViewModel.ImportSampleProject1Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{sampleProject1File}' -ProjectKind:'Tutorial' -MoveProjectToPresent:true";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.SampleProject2File))
				{
					var sampleProject2File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.SampleProject2File}";
					MtBootstrapperApplication.MainViewModel.ImportSampleProject2Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{sampleProject2File}' -ProjectKind:'Tutorial' -MoveProjectToPresent:true";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.SampleProject3File))
				{
					var sampleProject3File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.SampleProject3File}";
					MtBootstrapperApplication.MainViewModel.ImportSampleProject3Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{sampleProject3File}' -ProjectKind:'Tutorial' -MoveProjectToPresent:true";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.SampleProject4File))
				{
					var sampleProject4File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.SampleProject4File}";
					MtBootstrapperApplication.MainViewModel.ImportSampleProject4Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{sampleProject4File}' -ProjectKind:'Tutorial' -MoveProjectToPresent:true";
				}

				if (!string.IsNullOrEmpty(MtBootstrapperApplication.MainViewModel.SampleProject5File))
				{
					var sampleProject5File = $@"{MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath}\{MtBootstrapperApplication.MainViewModel.SampleProject5File}";
					MtBootstrapperApplication.MainViewModel.ImportSampleProject5Commandline = $@"'{serviceManagerPath}' /importProject '{sampleSystemName}' -ProjectExportFile:'{sampleProject5File}' -ProjectKind:'Tutorial' -MoveProjectToPresent:true";
				}
			}
		}

		static IEnumerable<string> FindLocalSqlServer()
		{
			// The list is never null, so callers can use FirstOrDefault or Reverse on it even when
			// nothing is found.
			var localInstances = new List<string>();
			try
			{
				var localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				// The 64-bit view is used if it yields at least one instance, and the 32-bit view
				// only otherwise; results from the two views are never merged.
				if (TryGetInstalledSqlServerInstancesByRegistry(localMachine64, out localInstances))
					return localInstances;

				var localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				if (TryGetInstalledSqlServerInstancesByRegistry(localMachine32, out localInstances))
					return localInstances;
			}
			catch (Exception)
			{
			}

			// After an exception, the list returned is whatever localInstances refers to at that
			// point; it is empty when no instance was found.
			return localInstances;
		}

		static bool TryGetInstalledSqlServerInstancesByRegistry(RegistryKey localMachineRegistry, out List<string> installedInstances)
		{
			// The out list is assigned before any registry access, so the caller's variable always
			// refers to a list, even one that is only partly filled.
			installedInstances = new List<string>();
			var sqlServerKey = localMachineRegistry.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
			if (sqlServerKey != null)
			{
				// A missing value gives an empty array. A value that is not a multi-string makes
				// the cast throw, and FindLocalSqlServer catches that.
				var dbInstances = (string[])sqlServerKey.GetValue("InstalledInstances", new string[0]);
				foreach (var dbInstance in dbInstances)
				{
					// to make SQlInstance work, use MachineName when using the default instance.
					var dataSource = dbInstance == "MSSQLSERVER" ? Environment.MachineName : Environment.MachineName + @"\" + dbInstance;
					// The default instance maps to the bare machine name and named instances to
					// machine\instance. On machine PC1, ["MSSQLSERVER","SQLEXPRESS"] gives
					// ["PC1","PC1\SQLEXPRESS"]; repeated names are added only once.
					if (!installedInstances.Contains(dataSource))
						installedInstances.Add(dataSource);
				}
			}

			return installedInstances.Any();
		}

		void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
		{
		}

		static bool IsFilestreamEnabled(string localDatasource)
		{
			try
			{
				// The outer try also covers failures while building the connection; both catch
				// blocks only log to the engine and fall through to false.
				using (var sqlCon = new SqlConnection(GetConnectionString(localDatasource, "master", true)))
				{
					try
					{
						sqlCon.Open();

						using (var objCmd = new SqlCommand())
						{
							// Queries the server's effective FILESTREAM level as a single scalar;
							// a null or non-numeric result falls through to false.
							objCmd.CommandText = "SELECT SERVERPROPERTY ('FilestreamEffectiveLevel');";
							objCmd.Connection = sqlCon;

							var result = objCmd.ExecuteScalar();
							// Only level 3 returns true; levels 0 to 2 return false.
							if (result != null && int.TryParse(result.ToString(), out var filestreamEffectiveLevel))
								return filestreamEffectiveLevel == 3;
						}
					}
					catch (Exception ex)
					{
						MtBootstrapperApplication.MainViewModel.Engine.Log(LogLevel.Error, ex.Message);
					}
					finally
					{
						// Close runs even when the query throws, before the using block disposes
						// the connection.
						sqlCon.Close();
					}
				}
			}
			catch (Exception ex)
			{
				MtBootstrapperApplication.MainViewModel.Engine.Log(LogLevel.Error, ex.Message);
			}

			return false;
		}


		/// <summary>
		/// Checks if existing SQL server is matching minimal required version.
		/// </summary>
		static bool IsSqlServerVersionCompatible(string localDatasource)
		{
			try
			{
				using (var sqlCon = new SqlConnection(GetConnectionString(localDatasource, "master", true)))
				{
					// Open sits outside the inner try, so an unreachable server is logged by the
					// outer catch and the method returns false.
					sqlCon.Open();
					long? connectedSqlServerProductMajorVersionNumber = null;
					try
					{
						using (var objCmd = new SqlCommand())
						{
							objCmd.CommandText = "SELECT SERVERPROPERTY ('productversion')";
							objCmd.Connection = sqlCon;

							// The product version comes back as a string. A null, blank or
							// unparsable value leaves the major number unset, which the check
							// below treats as incompatible.
							var result = objCmd.ExecuteScalar() as string;
							if (!string.IsNullOrWhiteSpace(result) && System.Version.TryParse(result, out var parsedProductVersion))
							{
								connectedSqlServerProductMajorVersionNumber = parsedProductVersion.Major;
							}
						}
					}
					catch (Exception ex)
					{
						MtBootstrapperApplication.MainViewModel.Engine.Log(LogLevel.Error, ex.Message);
					}
					finally
					{
						sqlCon.Close();
					}

					// Requires major version 13 or higher. For example, "15.0.2000.5" parses to
					// major 15 and passes, while "12.0.6024.0" fails.
					return connectedSqlServerProductMajorVersionNumber.HasValue && connectedSqlServerProductMajorVersionNumber.Value >= 13;
				}
			}
			catch (Exception ex)
			{
				MtBootstrapperApplication.MainViewModel.Engine.Log(LogLevel.Error, ex.Message);
			}

			return false;
		}

		/// <summary>
		/// Creates the SQLServer connection string
		/// </summary>
		/// <param name="datasource">The server (and if needed a instance name)</param>
		/// <param name="database">The database</param>
		/// <returns>SQLServer connection string</returns>
		public static string GetConnectionString(string datasource, string database, bool enablePooling)
		{
			// Returns null for an empty datasource; the callers here pass names from the registry
			// search, so they are never empty.
			if (string.IsNullOrEmpty(datasource))
				return null;

			var builder = new SqlConnectionStringBuilder();

			builder.DataSource = datasource;
			if (!enablePooling)
			{
				// Without pooling the connection is not pooled at all; with pooling the pool keeps
				// at least two connections open.
				builder.Pooling = false;
			}
			else
			{
				builder.MinPoolSize = 2;
			}
			// The connect timeout is 120 seconds, so an unreachable instance can delay ApplyBegin
			// by that long per check.
			builder.ConnectTimeout = 120;

			if (!string.IsNullOrEmpty(database))
				builder.InitialCatalog = database;

			// Windows authentication is used, so the checks run under the account that runs the
			// bootstrapper.
			builder.IntegratedSecurity = true;

			return builder.ToString();
		}

		void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
		{
			// After the SQL Server package runs, the command lines are rebuilt for the instance it
			// created, replacing the "localhost" fallback from ApplyBegin.
			if (e.PackageId == MtBootstrapperApplication.MainViewModel.SqlServerPackageKey)
			{
				// Takes the first instance in registry order, without the reversal or
				// compatibility checks ApplyBegin uses; an empty result again falls back to
				// "localhost".
				var localDatasource = FindLocalSqlServer().FirstOrDefault();
				SetCommandLines(localDatasource);
			}
		}

		void ExecuteError(object sender, ErrorEventArgs e)
		{
			// The lock keeps concurrent error callbacks from interleaving their state changes and
			// dialogs on this instance.
			lock (this)
			{
				if (!_mainViewModel.Canceled)
				{
					// Error code 1223 during apply puts back the state saved in PlanComplete.
					// ApplyComplete then sees the state equal to PreApplyState and leaves it, so
					// no Failed state or message appears.
					if (_mainViewModel.InstallationState == Constants.InstallationState.Applying && e.ErrorCode == 1223)
					{
						_mainViewModel.InstallationState = _mainViewModel.PreApplyState;
					}
					else
					{
						// The message is stored for every other error, even when no dialog
						// follows.
						Message = e.ErrorMessage;
						// Dialogs are only shown with full display; in passive or silent runs the
						// engine's own result is kept.
						if (Display.Full == MtBootstrapperApplication.MainViewModel.Command.Display)
						{
							if (ErrorType.ExePackage == e.ErrorType || ErrorType.WindowsInstaller == e.ErrorType)
							{
								// Do not ask to ignore failures from executable packages.
								// Do not ask to ignore specific known error codes. No dialog is
								// shown, and the engine's recommendation stands, so the failure
								// is not ignored.
							}
							else
							{
								var msgbox = MessageBoxButton.OK;
								// The low four bits of UIHint pick the button set. Hints 0, 1, 3
								// and 4 map to OK, OKCancel, YesNoCancel and YesNo; any other hint
								// keeps the OK default.
								switch (e.UIHint & 0xF)
								{
									case 0:
										msgbox = MessageBoxButton.OK;
										break;
									case 1:
										msgbox = MessageBoxButton.OKCancel;
										break;
									case 3:
										msgbox = MessageBoxButton.YesNoCancel;
										break;
									case 4:
										msgbox = MessageBoxButton.YesNo;
										break;
								}

								var result = MessageBoxResult.None;
								// The dialog runs on the view's dispatcher, and this handler waits
								// for the user's choice.
								MtBootstrapperApplication.View.Dispatcher.Invoke(() =>
								{
									var caption = string.Format(_mainViewModel.GetLocalizedString("Installation_Title"), _mainViewModel.SetupDisplayName);
									result = MessageBox.Show(MtBootstrapperApplication.View, e.ErrorMessage, caption, msgbox, MessageBoxImage.Hand);
								});
								// This holds only when the hint's low bits match the numeric value
								// of the chosen button set; the MessageBoxButton values OK,
								// OKCancel, YesNoCancel and YesNo are 0, 1, 3 and 4. A hint of 2
								// shows an OK box but leaves e.Result unchanged; otherwise the
								// MessageBoxResult is cast numerically into the engine's Result.
								if ((e.UIHint & 0xF) == (int)msgbox)
								{
									e.Result = (Result)result;
								}
							}
						}
					}
				}
				else
				{
					// After the user cancels, every later error answers Cancel without showing a
					// dialog.
					e.Result = Result.Cancel;
				}
			}
		}

		void ResolveSource(object sender, ResolveSourceEventArgs e)
		{
			// Set the retry counter
			int count;
			_downloadRetries.TryGetValue(e.PackageOrContainerId, out count);
			// An unseen id starts at 0 through TryGetValue. Calls with counts 0, 1 and 2 request a
			// download, and the fourth call, with count 3, answers Ok instead, as does any call
			// without a download source. ApplyBegin clears these counts for each apply.
			_downloadRetries[e.PackageOrContainerId] = count + 1;

			// Retry a total of 3 times, if we have that many retries
			e.Result = (count < 3 && !string.IsNullOrEmpty(e.DownloadSource)) ? Result.Download : Result.Ok;
		}

		void ApplyComplete(object sender, ApplyCompleteEventArgs e)
		{
			// The raw status is stored before any window handling, so it is recorded even when the
			// window closes or the dispatcher shuts down.
			MtBootstrapperApplication.MainViewModel.Result = e.Status;

			if (Display.Full == MtBootstrapperApplication.MainViewModel.Command.Display)
			{
				// With full display the window closes on its own only after a successful
				// UpdateReplace; every other outcome stays open for the user to read.
				if (Constants.HResult.Succeeded(e.Status)
					&& (LaunchAction.UpdateReplace == MtBootstrapperApplication.MainViewModel.PlannedAction))
				{
					MtBootstrapperApplication.MainViewModel.Engine.Log(LogLevel.Verbose, "Automatically closing the window since update successful.");
					MtBootstrapperApplication.Dispatcher.BeginInvoke((Action)(() =>
					{
						MtBootstrapperApplication.View.Close();
					}));
				}
			}
			else if (Display.Passive == MtBootstrapperApplication.MainViewModel.Command.Display)
			{
				MtBootstrapperApplication.MainViewModel.Engine.Log(LogLevel.Verbose, "Automatically closing the window for non-interactive install");
				// The close is queued with BeginInvoke, so the state updates below still run in
				// this handler first.
				MtBootstrapperApplication.Dispatcher.BeginInvoke((Action)(() =>
				{
					MtBootstrapperApplication.View.Close();
				}));
			}
			else
			{
				// With any other display mode the dispatcher is shut down directly, with no window
				// close.
				MtBootstrapperApplication.Dispatcher.InvokeShutdown();
			}

			// A state equal to PreApplyState means ExecuteError restored it after cancelling, so
			// it is kept; otherwise the HRESULT status decides Applied or Failed.
			if (_mainViewModel.InstallationState != _mainViewModel.PreApplyState)
			{
				_mainViewModel.InstallationState = Constants.HResult.Succeeded(e.Status) ?
					Constants.InstallationState.Applied : Constants.InstallationState.Failed;
			}

			// Both restart flags are set together, and only when the engine reports the restart as
			// required.
			if (ApplyRestart.RestartRequired == e.Restart)
			{
				_mainViewModel.RestartRequired = true;
				_mainViewModel.DoRestart = true;
			}
		}

		#endregion
	}
}
