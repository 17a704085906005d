/*
 * Stands in for Burn's engine: string variables live in a dictionary, Plan and Apply are only
 * recorded, and every other engine call throws. GetVariableString and FormatString follow the
 * engine's buffer rule, reporting the needed size when a buffer is too small so the caller can
 * retry. Start loads the application through the factory with the test assembly's config, seeds
 * the variables the application reads and installs a new static view model. It must therefore run
 * before any callback or view model use.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

// MtBootstrapperApplication.MainViewModel is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixtevo.objectifBootstrapper.Tests
{
    /// <summary>
    /// Test engine: Burn's string variables in a dictionary, and a record of Plan and Apply.
    /// </summary>
    public class TestEngine : IBootstrapperEngine
    {
        /// <summary>
        /// HRESULT forms of the Win32 not-found and more-data errors, returned for a missing
        /// variable and for a buffer that is too small.
        /// </summary>
        const int E_NOTFOUND = unchecked((int)0x80070490);
        const int E_MOREDATA = unchecked((int)0x800700EA);

        /// <summary>
        /// Holds every string variable. The tests and SetVariableString write it; GetVariableString
        /// and FormatString read it.
        /// </summary>
        public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
        /// <summary>
        /// Every Plan call in order, plus a count of Apply calls, so tests can check what the
        /// application asked for.
        /// </summary>
        public readonly List<LaunchAction> Planned = new List<LaunchAction>();
        public int Applied;

        /// <summary>
        /// Two-step read: a null or short buffer gets E_MOREDATA and the size including the
        /// terminator. Success copies the terminator too but returns the length without it: for 5.2
        /// the first call gives 4, the second copies 4 chars and sets 3.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            if (!Variables.TryGetValue(wzVariable, out var value))
                return E_NOTFOUND;
            // A null stored value reads as an empty string, which needs a one-char buffer.
            value = value ?? "";
            if (wzValue == IntPtr.Zero || pcchValue < value.Length + 1)
            {
                pcchValue = value.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy((value + "\0").ToCharArray(), 0, wzValue, value.Length + 1);
            pcchValue = value.Length;
            return 0;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            // Reads a null-terminated UTF-16 string from the pointer and overwrites any earlier
            // value.
            Variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            // Replaces each [Name] with its variable and unknown names with nothing: with
            // InstallFolder C:\Programs\Objectif, [InstallFolder]\Server becomes
            // C:\Programs\Objectif\Server. Only word characters inside brackets match, and results
            // are not formatted again.
            var value = Regex.Replace(wzIn, @"\[(\w+)\]", m => Variables.TryGetValue(m.Groups[1].Value, out var v) ? v : "");
            // Same size rule as GetVariableString; the StringBuilder is written only when the
            // result fits.
            if (pcchOut < value.Length + 1)
            {
                pcchOut = value.Length + 1;
                return E_MOREDATA;
            }
            wzOut.Clear().Append(value);
            pcchOut = value.Length;
            return 0;
        }

        /// <summary>
        /// Plan and Apply raise no callbacks, so the tests invoke OnPlanComplete and the others
        /// themselves.
        /// </summary>
        public void Plan(LaunchAction action) { Planned.Add(action); }
        public void Apply(IntPtr hwndParent) { Applied++; }
        public void Log(LogLevel level, string wzMessage) { }

        /// <summary>
        /// The members below throw, so any use of them by the application fails the test that
        /// causes it.
        /// </summary>
        public void GetPackageCount(out int pcPackages) { throw new NotImplementedException(); }
        public int GetVariableNumeric(string wzVariable, out long pllValue) { throw new NotImplementedException(); }
        public int GetVariableVersion(string wzVariable, out long pqwValue) { throw new NotImplementedException(); }
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotImplementedException(); }
        public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotImplementedException(); }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { throw new NotImplementedException(); }
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { throw new NotImplementedException(); }
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotImplementedException(); }
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { throw new NotImplementedException(); }
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { throw new NotImplementedException(); }
        public void SetVariableNumeric(string wzVariable, long llValue) { throw new NotImplementedException(); }
        public void SetVariableVersion(string wzVariable, long qwValue) { throw new NotImplementedException(); }
        public void CloseSplashScreen() { throw new NotImplementedException(); }
        public void Detect(IntPtr hwndParent) { throw new NotImplementedException(); }
        public int Elevate(IntPtr hwndParent) { throw new NotImplementedException(); }
        public void Quit(int dwExitCode) { throw new NotImplementedException(); }
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { throw new NotImplementedException(); }

        /// <summary>
        /// Loads the bootstrapper as Burn's host does, through the factory and the project's own
        /// config, and does what Run's first line does: creates the MainViewModel.
        /// </summary>
        public IBootstrapperApplication Start(LaunchAction action = LaunchAction.Install, Display display = Display.Full)
        {
            // Points the AppDomain's configuration file at the test assembly's .config, which the
            // factory reads to choose the application.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(TestEngine).Assembly.Location + ".config");
            // Reset on every Start, even for a reused engine, so tests that change these values
            // must do so after Start.
            Variables["PEVersion"] = "5.2.1.0";
            Variables["SetupLanguageCulture"] = "de-DE";
            if (Environment.Is64BitOperatingSystem)
                Variables["IsSetup64"] = "1";

            // Command is a struct with private fields. They are set through reflection on a boxed
            // copy, because setting them on an unboxed local would change only a temporary copy;
            // the cast then takes the updated value.
            object boxed = new Command();
            typeof(Command).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boxed, action);
            typeof(Command).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boxed, display);
            var command = (Command)boxed;
            var ba = new BootstrapperApplicationFactory().Create(this, ref command);
            // Replaces the static MainViewModel with one bound to the new application, so each
            // Start drops the state earlier steps left behind.
            typeof(MtBootstrapperApplication).GetProperty("MainViewModel").SetValue(null, new MainViewModel((BootstrapperApplication)ba));
            return ba;
        }

        /// <summary>
        /// Reads the static property, so it always means the view model of the latest Start.
        /// </summary>
        public static MainViewModel ViewModel => MtBootstrapperApplication.MainViewModel;
    }
}
