/*
 * Hosts the installer window and wires it to the shared view model. The constructor closes the
 * splash screen once the window loads, ends the dispatcher loop when it closes, and hands the view
 * model the native window handle. The handlers load the licence RTF into a rich text box, keep the
 * window open while installation is initializing or applying, and open hyperlink targets through
 * the shell, showing localized message boxes on failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using Ixtevo.objectifBootstrapper.Constants;

namespace Ixtevo.objectifBootstrapper
{
    public partial class MainView : Window
    {
        public MainView(MainViewModel viewModel)
        {
            DataContext = viewModel;
            Loaded += delegate { viewModel.Engine.CloseSplashScreen(); };
            // Shutting down the dispatcher lets Dispatcher.Run in MtBootstrapperApplication.Run
            // return, so Engine.Quit is reached only after this window closes.
            Closed += delegate { Dispatcher.InvokeShutdown(); };
            InitializeComponent();
            // EnsureHandle creates the Win32 handle before the window is shown, so the view model
            // holds a valid handle right after construction.
            viewModel.ViewWindowHandle = new WindowInteropHelper(this).EnsureHandle();
        }

        private void RichTextBoxLicence_OnLoaded(object sender, RoutedEventArgs e)
        {
            var rtb = (RichTextBox)sender;
            // BootstrapperApplicationPath is the Burn variable that the MainViewModel constructor
            // fills with this assembly's directory, so the licence is expected next to the
            // bootstrapper DLL.
            var rtfFilePath = MtBootstrapperApplication.MainViewModel.BootstrapperApplicationPath + @"\License.rtf";
            // A missing License.rtf leaves the page empty instead of throwing. The file is only
            // read.
            if (!File.Exists(rtfFilePath))
                return;
            using(var fileStream = new FileStream(rtfFilePath, FileMode.Open, FileAccess.Read))
            {
                // The range spans the whole document, so Load replaces any existing content with
                // the RTF instead of appending to it.
                var range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                range.Load(fileStream, DataFormats.Rtf);
            }
        }

        private void OracleSysPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
        {}

        private void OnSettingsPageGridLoaded(object sender, RoutedEventArgs e)
        {}

        private void OnClosing(object sender, CancelEventArgs e)
        {
            var mainViewModel = (MainViewModel)((FrameworkElement)sender).DataContext;

            if (mainViewModel == null)
                return;

            // Closing is vetoed only in the Applying and Initializing states. For example, Applied
            // or Failed leave Cancel false and the window closes.
            e.Cancel = mainViewModel.InstallationState == InstallationState.Applying || mainViewModel.InstallationState == InstallationState.Initializing;
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var vm = DataContext as MainViewModel;
            if (vm == null) return;

            string path = e.Uri.OriginalString;
            if (string.IsNullOrWhiteSpace(path)) return;

            try
            {
                // Targets containing '@' skip the file check and go straight to Process.Start. All
                // other targets must exist on disk.
                if (!path.Contains("@") && !File.Exists(path))
                {
                    MessageBox.Show(MtBootstrapperApplication.View, string.Format(vm.GetLocalizedString("Error_FileNotExists"), path), string.Format(vm.GetLocalizedString("Installation_Title"), vm.SetupDisplayName), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                Process.Start(path);
            }
            catch (Exception ex)
            {
                // Any exception from Process.Start is reported with the target path and the
                // exception text instead of escaping the event handler.
                MessageBox.Show(MtBootstrapperApplication.View, string.Format(vm.GetLocalizedString("Error_CouldNotOpenLink"), path, ex.Message), string.Format(vm.GetLocalizedString("Installation_Title"), vm.SetupDisplayName), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
