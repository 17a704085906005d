namespace Ixtevo.objectifBootstrapper.Constants
{
    /// <summary>
    /// The wizard's state in the Burn engine's detect, plan and apply; Initializing is the state
    /// before detect.
    /// </summary>
    public enum InstallationState
    {
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        Applying,
        Applied,
        Failed,
        ExistingDbNotCompatible
    }
}
