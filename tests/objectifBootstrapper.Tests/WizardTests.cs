/*
 * Steps through the installer wizard by executing the view model's commands and setting its state,
 * checking which page shows and which buttons are enabled. Whether detection finds the product
 * installed decides the path: licence and options for a new install, the existing installation
 * page otherwise. Commands that start an action plan it on the TestEngine, so Planned shows what
 * was chosen.
 */
using Ixtevo.objectifBootstrapper.Constants;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Ixtevo.objectifBootstrapper.Tests
{
    public class WizardTests
    {
        [Fact]
        public void InstallLeadsThroughLicenceAndOptions()
        {
            var engine = new TestEngine();
            engine.Start().OnDetectBegin(false, 3);
            var vm = TestEngine.ViewModel;
            var installation = vm.InstallationViewModel;

            Assert.Equal(InstallerPage.WelcomePage, vm.CurrentInstallerPage);
            Assert.True(vm.NextPageEnabled);
            vm.NextPageCommand.Execute(null);
            Assert.Equal(InstallerPage.LicencePage, vm.CurrentInstallerPage);
            // Next stays disabled on the licence page until the licence is accepted.
            Assert.False(vm.NextPageEnabled);
            vm.LicenceAccepted = true;
            Assert.True(vm.NextPageEnabled);
            // Install is enabled only once the options page is reached.
            Assert.False(installation.InstallEnabled);
            vm.NextPageCommand.Execute(null);
            Assert.Equal(InstallerPage.OptionsPage, vm.CurrentInstallerPage);
            Assert.True(installation.InstallEnabled);

            vm.PrevPageCommand.Execute(null);
            Assert.Equal(InstallerPage.LicencePage, vm.CurrentInstallerPage);
            vm.PrevPageCommand.Execute(null);
            Assert.Equal(InstallerPage.WelcomePage, vm.CurrentInstallerPage);

            // Executing Install after navigating back still plans exactly one Install.
            installation.InstallCommand.Execute(null);
            Assert.Equal(new[] { LaunchAction.Install }, engine.Planned);
        }

        [Fact]
        public void RepairAndUninstallLeadThroughTheExistingInstallation()
        {
            var engine = new TestEngine();
            engine.Start().OnDetectBegin(true, 3);
            var vm = TestEngine.ViewModel;
            var installation = vm.InstallationViewModel;

            // With the product present, Next skips licence and options and goes to the existing
            // installation page.
            vm.NextPageCommand.Execute(null);
            Assert.Equal(InstallerPage.ExistingInstallationPage, vm.CurrentInstallerPage);
            Assert.True(vm.PrevPageEnabled);
            vm.PrevPageCommand.Execute(null);
            Assert.Equal(InstallerPage.WelcomePage, vm.CurrentInstallerPage);

            // Install is offered only for an absent product, repair and uninstall for a present
            // one. Each plans its own action, in the order executed.
            Assert.False(installation.InstallEnabled);
            Assert.True(installation.RepairEnabled);
            Assert.True(installation.UninstallEnabled);
            installation.RepairCommand.Execute(null);
            installation.UninstallCommand.Execute(null);
            Assert.Equal(new[] { LaunchAction.Repair, LaunchAction.Uninstall }, engine.Planned);
        }

        [Fact]
        public void ResultsShowTheirPagesAndCommands()
        {
            var engine = new TestEngine();
            engine.Start();
            var vm = TestEngine.ViewModel;
            var installation = vm.InstallationViewModel;
            Assert.True(vm.CancelEnabled);
            // Setting InstallationState alone chooses the page and the buttons; Applied shows the
            // complete page and disables cancel.
            vm.InstallationState = InstallationState.Applied;
            Assert.Equal(InstallerPage.InstallationCompletePage, vm.CurrentInstallerPage);
            Assert.True(installation.CompleteEnabled);
            Assert.False(vm.CancelEnabled);

            // Plans Repair directly so Try again has an action to repeat; Planned then holds
            // Repair twice.
            MtBootstrapperApplication.Plan(LaunchAction.Repair);
            vm.InstallationState = InstallationState.Failed;
            Assert.Equal(InstallerPage.InstallationFailedPage, vm.CurrentInstallerPage);
            Assert.True(installation.TryAgainEnabled);
            installation.TryAgainCommand.Execute(null);
            Assert.Equal(new[] { LaunchAction.Repair, LaunchAction.Repair }, engine.Planned);

            new TestEngine().Start();
            // Failed after a cancel shows the canceled page instead of the failed page.
            TestEngine.ViewModel.Canceled = true;
            TestEngine.ViewModel.InstallationState = InstallationState.Failed;
            Assert.Equal(InstallerPage.InstallationCanceledPage, TestEngine.ViewModel.CurrentInstallerPage);

            new TestEngine().Start();
            // An incompatible existing database also ends on the canceled page.
            TestEngine.ViewModel.InstallationState = InstallationState.ExistingDbNotCompatible;
            Assert.Equal(InstallerPage.InstallationCanceledPage, TestEngine.ViewModel.CurrentInstallerPage);
        }
    }
}
