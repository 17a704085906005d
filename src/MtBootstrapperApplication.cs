/*
 * Serves as the Burn bootstrapper application that the assembly attribute registers. Run creates
 * the shared view model, captures the dispatcher, starts detection, and creates the window only
 * for Full or Passive display, after applying the setup culture. It then blocks in the dispatcher
 * loop until MainView's Closed handler shuts it down, and quits the engine with
 * MainViewModel.Result. Plan records the action on the view model before asking the engine to plan
 * it.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Ixtevo.objectifBootstrapper.Configuration;

[assembly: BootstrapperApplication(typeof(Ixtevo.objectifBootstrapper.MtBootstrapperApplication))]

namespace Ixtevo.objectifBootstrapper
{
    public class MtBootstrapperApplication : BootstrapperApplication
    {
        public static Dispatcher Dispatcher { get; private set; }
        public static MainViewModel MainViewModel { get; private set; }
        public static MainView View { get; private set; }

        protected override void Run()
        {
            MainViewModel = new MainViewModel(this);
            // This is the thread that runs Dispatcher.Run below, and it is the dispatcher that
            // MainView's Closed handler shuts down.
            Dispatcher = Dispatcher.CurrentDispatcher;

            //Burn: detect
            Engine.Detect();

            // In other display modes no window is created, and Dispatcher.Run returns only once
            // something else invokes shutdown.
            if (MainViewModel.Command.Display == Display.Full || MainViewModel.Command.Display == Display.Passive)
            {
                SetCultureTo(MainViewModel.SetupLanguageCulture);
                // Runs before MainView is constructed, so the window's elements pick up the
                // overridden default Language.
                OverrideLanguageProperty();
                View = new MainView(MainViewModel);
                View.Show();
            }

            Dispatcher.Run();
            Engine.Quit(MainViewModel.Result);
        }

        public static void Plan(LaunchAction action)
        {
            // Setting the action first updates IsInstalling and IsUninstalling before the engine
            // starts planning.
            MainViewModel.PlannedAction = action;
            MainViewModel.Engine.Plan(MainViewModel.PlannedAction);
        }

        private static void SetCultureTo(string cultureName)
        {
            if (string.IsNullOrWhiteSpace(cultureName))
                return;

            // Both cultures already matching the name, compared case-insensitively, means nothing
            // needs to change.
            if (   System.Threading.Thread.CurrentThread.CurrentCulture.Name.Equals(cultureName, StringComparison.InvariantCultureIgnoreCase) 
                && System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Equals(cultureName, StringComparison.InvariantCultureIgnoreCase))
                return;

            // The cloned formats are attached to the new culture, so only the language changes
            // while number and date formatting keep the previous culture's settings. For example,
            // a de-DE thread switched to en-US still formats decimals with a comma.
            var numberFormat = (System.Globalization.NumberFormatInfo)System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone();
            var dateTimeFormat = (System.Globalization.DateTimeFormatInfo)System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.Clone();

            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(cultureName)
            {
                NumberFormat = numberFormat, 
                DateTimeFormat = dateTimeFormat
            };

            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        }

        private static void OverrideLanguageProperty()
        {
            // WPF elements default their Language to en-US regardless of the thread culture. This
            // override makes the current culture's IETF tag the default for every
            // FrameworkElement.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
        }
    }
}
