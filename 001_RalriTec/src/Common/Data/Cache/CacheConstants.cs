/*
 * Durations passed to the cache service; Ignore, which is -1, is its default cacheDuration.
 */
namespace RalriTec.Common.Data.Cache
{
    public static class CacheConstants
    {
        public const int Ignore = -1;
        public const int MainMenuItemDuration = 1;
        public const int ActivityDuration = 1;
        public const int RotationDuration = 1;
    }
}
