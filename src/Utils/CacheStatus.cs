/*
 * States a cache can be in, from unvalidated to available or outdated.
 */
namespace HMI.Utils
{
    public enum CacheStatus
    {
        UnvalidatedApplication,
        NoCacheAvailable,
        Available,
        Outdated
    }
}
