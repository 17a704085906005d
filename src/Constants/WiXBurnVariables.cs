/*
 * Gathers the names of Burn bundle variables as public string constants, so code that reads or
 * sets a variable shares one spelling instead of repeating literals. Each constant's value is the
 * variable name itself and must match the name the bundle gives that variable. Because these are
 * const fields, their values are copied into every assembly that uses them when it is compiled, so
 * changing a value requires rebuilding those callers. The class holds no state and no methods.
 */
namespace Ixtevo.objectifBootstrapper.Constants
{
    /// <summary>
    /// WiX variable names
    /// </summary>
    public class WiXBurnVariables
    {
        public const string BURN_BUNDLE_INSTALL_DIRECTORY_VARIABLE = "InstallFolder";
        public const string BURN_BUNDLE_SETUP_PE_VERSION_VARIABLE = "PEVersion";
        public const string BURN_BUNDLE_SHORT_VERSION_VARIABLE = "ShortVersion";
        public const string BURN_BUNDLE_PRODUCT_SHORT_NAME_VARIABLE = "ProductShortName";
        public const string BURN_BUNDLE_IS_SQL_SERVER_INSTALLED_VARIABLE = "IsSqlServerInstalled";
        public const string BURN_BUNDLE_IS_VSTO_INSTALLED_VARIABLE = "IsVSTOInstalled";
        public const string BURN_BUNDLE_IS_CODEMETER_INSTALLED_VARIABLE = "IsCodeMeterInstalled";
        public const string BURN_BUNDLE_TRIAL_CREATOR_INSTALL_COMMANDLINE_VARIABLE = "TrialCreatorInstallCommandline";
        public const string BURN_BUNDLE_EDITION_VARIABLE = "Edition";
        public const string BURN_BUNDLE_SET_EDITION_COMMANDLINE_VARIABLE = "SetEditionCommandline";


        // custom more
        public const string BURN_BUNDLE_SAMPLE_SYSTEM_INSTALL_NAME_VARIABLE = "SampleSystemInstallName";
        /// <summary>
        /// Constant names and values can be worded differently, as here where CREATOR_RELATIVE_PATH
        /// maps to SampleSystemCreatorRelativePath; lookups always use the value.
        /// </summary>
        public const string BURN_BUNDLE_SAMPLE_SYSTEM_CREATOR_RELATIVE_PATH_VARIABLE= "SampleSystemCreatorRelativePath";
        public const string BURN_BUNDLE_SAMPLE_SYSTEM_RELATIVE_DATA_PATH_VARIABLE = "SampleSystemRelativeDataPath";
        public const string BURN_BUNDLE_SAMPLE_SYSTEM_CREATOR_INSTALL_COMMANDLINE_VARIABLE = "SampleSystemCreatorInstallCommandline";
        /// <summary>
        /// Template import command-line keys are numbered 1 through 5, five in all, and match the
        /// ProjectTemplate1File to ProjectTemplate5File keys below by index.
        /// </summary>
        public const string BURN_BUNDLE_IMPORT_PROJECT_TEMPLATE1_COMMANDLINE_VARIABLE= "ImportProjectTemplate1Commandline";
        public const string BURN_BUNDLE_IMPORT_PROJECT_TEMPLATE2_COMMANDLINE_VARIABLE= "ImportProjectTemplate2Commandline";
        public const string BURN_BUNDLE_IMPORT_PROJECT_TEMPLATE3_COMMANDLINE_VARIABLE= "ImportProjectTemplate3Commandline";
        public const string BURN_BUNDLE_IMPORT_PROJECT_TEMPLATE4_COMMANDLINE_VARIABLE= "ImportProjectTemplate4Commandline";
        public const string BURN_BUNDLE_IMPORT_PROJECT_TEMPLATE5_COMMANDLINE_VARIABLE= "ImportProjectTemplate5Commandline";

        /// <summary>
        /// Sample project import keys start at 0 and run through 5, six in all, one more than the
        /// template keys; the SampleProjectNFile keys below use the same 0 to 5 range.
        /// </summary>
        public const string BURN_BUNDLE_IMPORT_SAMPLE_PROJECT0_COMMANDLINE_VARIABLE= "ImportSampleProject0Commandline";
        public const string BURN_BUNDLE_IMPORT_SAMPLE_PROJECT1_COMMANDLINE_VARIABLE = "ImportSampleProject1Commandline";
        public const string BURN_BUNDLE_IMPORT_SAMPLE_PROJECT2_COMMANDLINE_VARIABLE = "ImportSampleProject2Commandline";
        public const string BURN_BUNDLE_IMPORT_SAMPLE_PROJECT3_COMMANDLINE_VARIABLE = "ImportSampleProject3Commandline";
        public const string BURN_BUNDLE_IMPORT_SAMPLE_PROJECT4_COMMANDLINE_VARIABLE = "ImportSampleProject4Commandline";
        public const string BURN_BUNDLE_IMPORT_SAMPLE_PROJECT5_COMMANDLINE_VARIABLE = "ImportSampleProject5Commandline";

        /// <summary>
        /// One path key with no index, unlike the numbered file and command-line keys around it.
        /// </summary>
        public const string BURN_BUNDLE_SAMPLE_PROJECTS_PATH_VARIABLE = "SampleProjectsPath";

        /// <summary>
        /// Each file key pairs with the import command-line key of the same index above, for
        /// example ProjectTemplate3File with ImportProjectTemplate3Commandline.
        /// </summary>
        public const string BURN_BUNDLE_PROJECT_TEMPLATE1_FILE_VARIABLE = "ProjectTemplate1File";
        public const string BURN_BUNDLE_PROJECT_TEMPLATE2_FILE_VARIABLE = "ProjectTemplate2File";
        public const string BURN_BUNDLE_PROJECT_TEMPLATE3_FILE_VARIABLE = "ProjectTemplate3File";
        public const string BURN_BUNDLE_PROJECT_TEMPLATE4_FILE_VARIABLE = "ProjectTemplate4File";
        public const string BURN_BUNDLE_PROJECT_TEMPLATE5_FILE_VARIABLE = "ProjectTemplate5File";

        public const string BURN_BUNDLE_SAMPLE_PROJECT0_FILE_VARIABLE = "SampleProject0File";
        public const string BURN_BUNDLE_SAMPLE_PROJECT1_FILE_VARIABLE = "SampleProject1File";
        public const string BURN_BUNDLE_SAMPLE_PROJECT2_FILE_VARIABLE = "SampleProject2File";
        public const string BURN_BUNDLE_SAMPLE_PROJECT3_FILE_VARIABLE = "SampleProject3File";
        public const string BURN_BUNDLE_SAMPLE_PROJECT4_FILE_VARIABLE = "SampleProject4File";
        public const string BURN_BUNDLE_SAMPLE_PROJECT5_FILE_VARIABLE = "SampleProject5File";


        /// <summary>
        /// The sample system template has one relative-path key and one file key, with no
        /// numbering.
        /// </summary>
        public const string BURN_BUNDLE_SAMPLE_SYSTEM_TEMPLATE_RELATIVE_PATH_VARIABLE = "SampleSystemTemplateRelativePath";
        public const string BURN_BUNDLE_SAMPLE_SYSTEM_TEMPLATE_FILE_VARIABLE = "SampleSystemTemplateFile";

        public const string BURN_BUNDLE_BOOTSTRAPPER_APPLICATION_PATH_VARIABLE = "BootstrapperApplicationPath";
        public const string BURN_BUNDLE_TEMP_FOLDER_VARIABLE = "TempFolder";
        public const string BURN_BUNDLE_SETUP_DISPLAY_NAME_VARIABLE = "SetupDisplayName";
        public const string BURN_BUNDLE_SETUP_LANGUAGE_CULTURE_VARIABLE = "SetupLanguageCulture";
        public const string BURN_BUNDLE_SQL_SERVER_PACKAGE_KEY_VARIABLE = "SqlServerPackageKey";
        public const string BURN_BUNDLE_IS_SETUP64_VARIABLE = "IsSetup64";
        /// <summary>
        /// WixBundleLog is a variable that Burn itself sets to the log file path, so this key reads
        /// that built-in value rather than defining a new one.
        /// </summary>
        public const string BURN_BUNDLE_LOG_FILE_VARIABLE = "WixBundleLog";
    }
}
