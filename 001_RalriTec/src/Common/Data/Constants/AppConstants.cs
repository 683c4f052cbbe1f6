/*
 * Shared string identifiers used across the app, with a nested group holding the geofencing ones.
 */
namespace RalriTec.Common.Data.Constants;

public static class AppConstants
{
    public const string MyQuickPass = "MyQuickPass";

    public static class Geofencing
    {
        public const string Identifier = "Geofencing";
        public const string Overlapping = "GeofencingOverlapping";
    }
}
