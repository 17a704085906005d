/*
 * Drives MtBootstrapperApplication through the engine callbacks Burn would raise, with TestEngine
 * standing in for the engine. The tests check the effects on the static view model and on the
 * engine's variables, plans and applies. Each test calls Start first, which builds the application
 * and a fresh view model. Callbacks are then raised by hand in Burn's order: detect before plan
 * before apply. A status of 0 means success and E_FAIL means failure.
 */
using System;
using Ixtevo.objectifBootstrapper.Constants;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Ixtevo.objectifBootstrapper.Tests
{
    public class EngineJobTests
    {
        /// <summary>
        /// The standard COM generic failure HRESULT, passed as the status of the complete callbacks
        /// to take their failure paths.
        /// </summary>
        const int E_FAIL = unchecked((int)0x80004005);

        [Fact]
        public void FactoryLoadsTheBootstrapperThroughTheProjectsConfig()
        {
            // Start creates the application through BootstrapperApplicationFactory and the test
            // assembly's config, so the returned type shows which class that config selects.
            Assert.IsType<MtBootstrapperApplication>(new TestEngine().Start());
        }

        [Fact]
        public void DetectSetsTheInstallationState()
        {
            var engine = new TestEngine();
            engine.Start().OnDetectBegin(false, 3);
            Assert.Equal(InstallationState.DetectedAbsent, TestEngine.ViewModel.InstallationState);
            Assert.Equal("5.2", engine.Variables["ShortVersion"]);

            // Starting the same engine again replaces the static view model, so this check sees
            // only the second detection, where the bundle is installed.
            engine.Start().OnDetectBegin(true, 3);
            Assert.Equal(InstallationState.DetectedPresent, TestEngine.ViewModel.InstallationState);

            // A setup whose bitness does not fit the machine fails with the German text.
            engine = new TestEngine();
            var ba = engine.Start();
            // Start sets IsSetup64 only on a 64-bit system, so flipping it here makes the setup's
            // bitness the opposite of the machine's in both cases.
            if (Environment.Is64BitOperatingSystem)
                engine.Variables.Remove("IsSetup64");
            else
                engine.Variables["IsSetup64"] = "1";
            ba.OnDetectBegin(false, 3);
            Assert.Equal(InstallationState.Failed, TestEngine.ViewModel.InstallationState);
            Assert.Equal(InstallerPage.InstallationFailedPage, TestEngine.ViewModel.CurrentInstallerPage);
            // Start sets SetupLanguageCulture to de-DE, which is why the expected text is German.
            // Its wording depends on which side of the mismatch the machine is on.
            Assert.Equal(Environment.Is64BitOperatingSystem ? "Sie Setup-32-Bit auf 64-Bit Windows ausführen." : "Sie Setup-64-Bit auf 32-Bit Windows ausführen.",
                TestEngine.ViewModel.InstallationFailedMessage);

            ba = new TestEngine().Start();
            ba.OnDetectBegin(true, 3);
            // A related bundle with a Downgrade operation leaves the state unchanged until
            // detection completes, which then turns it into DetectedNewer.
            ba.OnDetectRelatedBundle("{B}", RelationType.Upgrade, "", true, 0, RelatedOperation.Downgrade);
            Assert.Equal(InstallationState.DetectedPresent, TestEngine.ViewModel.InstallationState);
            ba.OnDetectComplete(0);
            Assert.Equal(InstallationState.DetectedNewer, TestEngine.ViewModel.InstallationState);

            ba = new TestEngine().Start();
            ba.OnDetectBegin(false, 3);
            // A failed detect status ends in the Failed state even though detection began
            // normally.
            ba.OnDetectComplete(E_FAIL);
            Assert.Equal(InstallationState.Failed, TestEngine.ViewModel.InstallationState);
        }

        [Fact]
        public void NonInteractiveRunsPlanAndApplyByThemselves()
        {
            // With no UI or a passive UI nobody clicks through the wizard, so completing detection
            // must plan the launch action itself, here exactly one Repair.
            foreach (var display in new[] { Display.None, Display.Passive })
            {
                var engine = new TestEngine();
                var ba = engine.Start(LaunchAction.Repair, display);
                ba.OnDetectBegin(true, 3);
                ba.OnDetectComplete(0);
                Assert.Equal(new[] { LaunchAction.Repair }, engine.Planned);
            }

            var uninstall = new TestEngine();
            // Uninstall is planned from OnDetectComplete alone, with no OnDetectBegin before it.
            uninstall.Start(LaunchAction.Uninstall).OnDetectComplete(0);
            Assert.Equal(new[] { LaunchAction.Uninstall }, uninstall.Planned);

            var full = new TestEngine();
            var fullBa = full.Start();
            fullBa.OnDetectBegin(false, 3);
            fullBa.OnDetectComplete(0);
            // With the full UI, detection plans nothing and the wizard waits for the user's
            // choice.
            Assert.Empty(full.Planned);

            fullBa.OnPlanComplete(0);
            Assert.Equal(InstallationState.Applying, TestEngine.ViewModel.InstallationState);
            Assert.Equal(InstallerPage.ProgressPage, TestEngine.ViewModel.CurrentInstallerPage);
            Assert.Equal(1, full.Applied);

            fullBa = new TestEngine().Start();
            // Plan failure is reported even when no detection has run.
            fullBa.OnPlanComplete(E_FAIL);
            Assert.Equal(InstallationState.Failed, TestEngine.ViewModel.InstallationState);
        }

        [Fact]
        public void TheNetfxPackageIsLeftOutOfThePlan()
        {
            var engine = new TestEngine();
            // MbaNetfxPackageId names the package to skip. Planning that package turns its
            // requested state to None, while any other package keeps the state it came with.
            engine.Variables["MbaNetfxPackageId"] = "NetFx48";
            var ba = engine.Start();

            var state = RequestState.Present;
            ba.OnPlanPackageBegin("NetFx48", ref state);
            Assert.Equal(RequestState.None, state);

            state = RequestState.Present;
            ba.OnPlanPackageBegin("Server", ref state);
            Assert.Equal(RequestState.Present, state);
        }

        [Fact]
        public void CompletingTheSqlServerPackageWritesTheServiceManagerCommandLines()
        {
            var engine = new TestEngine();
            var ba = engine.Start();
            var path = TestEngine.ViewModel.BootstrapperApplicationPath;
            // Built from InstallFolder, the Server folder and the ShortVersion 5.2 derived from
            // PEVersion, and wrapped in single quotes.
            var sm = @"'C:\Programs\Objectif\Server\5.2\ServiceManager.exe'";
            engine.Variables["SqlServerPackageKey"] = "SqlExpress";
            engine.Variables["InstallFolder"] = @"C:\Programs\Objectif";
            engine.Variables["Edition"] = "Trial";
            engine.Variables["SampleSystemInstallName"] = "Sample System";
            engine.Variables["SampleSystemTemplateFile"] = "Sample.bak";
            engine.Variables["ProjectTemplate2File"] = "Template2.mtx";
            engine.Variables["SampleProject0File"] = "Tutorial0.mtx";

            // Only the package whose id equals SqlServerPackageKey writes the command lines; the
            // Server package leaves the variables untouched.
            ba.OnExecutePackageComplete("Server", 0, ApplyRestart.None, 0);
            Assert.False(engine.Variables.ContainsKey("TrialCreatorInstallCommandline"));

            ba.OnExecutePackageComplete("SqlExpress", 0, ApplyRestart.None, 0);
            Assert.Equal($"{sm} /activateTrialEdition", engine.Variables["TrialCreatorInstallCommandline"]);
            Assert.Equal($"{sm} /setEdition -Edition:'Trial'", engine.Variables["SetEditionCommandline"]);
            // The space in SampleSystemInstallName becomes an underscore, and the template file is
            // joined to the bootstrapper application path.
            Assert.Equal($@"{sm} /create 'Sample_System' -DataSource:'localhost' -DataBaseTemplate:'{path}\Sample.bak' -Autostart:true -PublishToLocalWebService:true",
                engine.Variables["SampleSystemCreatorInstallCommandline"]);
            // Without SampleProjectsPath no import line is written.
            Assert.False(engine.Variables.ContainsKey("ImportProjectTemplate2Commandline"));

            // SampleProjectsPath only switches the import lines on; the expected paths still use
            // the application path. Lines appear only for numbered file variables that exist: 2
            // and 0 get one each, 1 gets none.
            engine.Variables["SampleProjectsPath"] = "Samples";
            ba.OnExecutePackageComplete("SqlExpress", 0, ApplyRestart.None, 0);
            Assert.Equal($@"{sm} /importProject 'Sample_System' -ProjectExportFile:'{path}\Template2.mtx' -ProjectKind:'TemplateProject'",
                engine.Variables["ImportProjectTemplate2Commandline"]);
            Assert.Equal($@"{sm} /importProject 'Sample_System' -ProjectExportFile:'{path}\Tutorial0.mtx' -ProjectKind:'Tutorial' -MoveProjectToPresent:true",
                engine.Variables["ImportSampleProject0Commandline"]);
            Assert.False(engine.Variables.ContainsKey("ImportProjectTemplate1Commandline"));
            Assert.False(engine.Variables.ContainsKey("ImportSampleProject1Commandline"));
        }

        [Fact]
        public void DownloadsAreRetriedThreeTimesPerPackage()
        {
            var ba = new TestEngine().Start();
            // Retries are counted per package: A gets three downloads and then Ok, while B starts
            // fresh. A package with no download URL is answered Ok at once.
            for (var i = 0; i < 3; i++)
                Assert.Equal(Result.Download, ba.OnResolveSource("A", "a.msi", "a.msi", "https://download/a.msi"));
            Assert.Equal(Result.Ok, ba.OnResolveSource("A", "a.msi", "a.msi", "https://download/a.msi"));
            Assert.Equal(Result.Download, ba.OnResolveSource("B", "b.msi", "b.msi", "https://download/b.msi"));
            Assert.Equal(Result.Ok, ba.OnResolveSource("C", "c.msi", "c.msi", null));
        }

        [Fact]
        public void ShutdownRestartsOnlyWhenRequiredAndChosen()
        {
            var ba = new TestEngine().Start();
            // Restart is returned only when a restart is both required and chosen; either flag
            // alone is not enough.
            TestEngine.ViewModel.RestartRequired = true;
            Assert.NotEqual(Result.Restart, ba.OnShutdown());
            TestEngine.ViewModel.DoRestart = true;
            Assert.Equal(Result.Restart, ba.OnShutdown());
            TestEngine.ViewModel.RestartRequired = false;
            Assert.NotEqual(Result.Restart, ba.OnShutdown());
        }

        [Fact]
        public void ProgressIsFollowedAndCanceledOnRequest()
        {
            var ba = new TestEngine().Start();
            // The second argument, the overall progress, is what the progress view model shows: 42
            // here, not 10.
            Assert.Equal(Result.Ok, ba.OnProgress(10, 42));
            Assert.Equal(42, TestEngine.ViewModel.ProgressViewModel.Progress);
            TestEngine.ViewModel.Canceled = true;
            Assert.Equal(Result.Cancel, ba.OnProgress(20, 50));
        }
    }
}
