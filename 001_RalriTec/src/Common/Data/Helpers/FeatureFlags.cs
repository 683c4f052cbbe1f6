namespace RalriTec.Common.Data.Helpers;

/// <summary>
/// Flags are get-only with fixed initializers, so changing one requires a rebuild.
/// </summary>
public static class FeatureFlags
{
    /// <summary>
    /// Feature flag to control access to the native implementation of the Clinical Hours module.
    /// When set to true, enables the native clinical hours features.
    /// </summary>
    public static bool EnableNativeClinicalHoursModule { get; } = false;
}
