/*
 * Enumerates the installer wizard's pages. The view model's CurrentInstallerPage takes these
 * values as detection, navigation and results move it.
 */
namespace Ixtevo.objectifBootstrapper.Constants
{
    /// <summary>
    /// The wizard's pages.
    /// </summary>
    public enum InstallerPage
    {
        Unknown,
        WelcomePage,
        Choices,
        LicencePage,
        OptionsPage,
        ExistingInstallationPage,
        ProgressPage,
        InstallationCompletePage,
        InstallationFailedPage,
        InstallationCanceledPage
    }
}
