/*
 * Combines a Realm-backed cache with network requests for data managers, and provides two fluent
 * request builders that run a caller's request under a per-method lock. A subclass calls
 * CreateRequest, configures the builder, then calls ExecuteAsync. The builder asks the manager's
 * GetSemaphore for a SemaphoreSlim keyed by the calling member name, so concurrent calls from the
 * same method run one at a time while calls from different methods proceed in parallel. The
 * generic builder tries the cache first, checks connectivity to choose between cached data, a
 * fallback or the network, and maps whichever source wins to the output type. Subclasses write
 * through AddToCacheAsync and AddRangeToCacheAsync, which pass their CacheDuration with every
 * entry.
 */
using RalriTec.Common.Data.Cache;
using Realms;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Networking;

namespace RalriTec.Common.Data.Manager;

public abstract class BaseManager<TCache> where TCache : RealmObject
{
    /// <summary>
    /// Guards _semaphores because Dictionary is not thread-safe; without the lock, two callers
    /// racing on a new member name could both try to add the key.
    /// </summary>
    private readonly object _lockObject = new ();
    /// <summary>
    /// Holds one SemaphoreSlim(1, 1) per caller member name; each is created on first use and kept
    /// for the lifetime of this manager instance, so locking only coordinates calls made through
    /// the same manager.
    /// </summary>
    private readonly IDictionary<string, SemaphoreSlim> _semaphores = new Dictionary<string, SemaphoreSlim>();
    
    protected BaseManager(ICacheService<TCache> cacheService, IConnectivity connectivityService)
    {
        CacheService = cacheService;
        ConnectivityService = connectivityService;
    }
    
    protected ICacheService<TCache> CacheService { get; }

    protected IConnectivity ConnectivityService { get; }

    protected abstract int CacheDuration { get; }
    
    public Task InvalidateCacheAsync()
    {
        return CacheService.InvalidateCacheAsync(); 
    }

    protected RequestBuilder<TCacheData, TRequestResult, TOut> CreateRequest<TCacheData, TRequestResult, TOut>() 
        where TOut : class
    {
        // Connectivity is read through the lambda when the cache is checked, not captured here, so
        // a builder sees the network state at execution time.
        return new RequestBuilder<TCacheData, TRequestResult, TOut>(GetSemaphore, () => ConnectivityService.NetworkAccess == NetworkAccess.Internet);
    }

    protected RequestBuilder CreateRequest()
    {
        return new RequestBuilder(GetSemaphore);
    }
    
    protected Task AddToCacheAsync(TCache cacheData)
    {
        return CacheService.AddAsync(cacheData, CacheDuration, true);
    }
    
    protected Task AddRangeToCacheAsync(IEnumerable<TCache> cacheData)
    {
        return CacheService.AddRangeAsync(cacheData, CacheDuration, true);
    }

    /// <summary>
    /// Creates the semaphore for a member name under the lock on first request and returns the same
    /// instance on every later call with that name; any exception inside is swallowed and yields
    /// null.
    /// </summary>
    private SemaphoreSlim? GetSemaphore(string memberName)
    {
        try
        {
            lock (_lockObject)
            {
                if (!_semaphores.ContainsKey(memberName))
                {
                    _semaphores.Add(memberName, new SemaphoreSlim(1, 1));
                }

                return _semaphores[memberName];
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}

/// <summary>
/// Runs a request that produces no result under the member-name semaphore, then runs the optional
/// completion callback while the semaphore is still held.
/// </summary>
public class RequestBuilder(Func<string, SemaphoreSlim?> semaphoreProvider)
{
    private readonly Func<string, SemaphoreSlim?> _semaphoreProvider = semaphoreProvider;
    private Func<Task>? _onRequestCompletedFunc;

    public RequestBuilder OnCompleted(Func<Task> onRequestCompletedFunc)
    {
        _onRequestCompletedFunc = onRequestCompletedFunc;
        return this;
    }

    /// <summary>
    /// memberName defaults to the calling method's name, so different methods don't block each
    /// other; passing the same explicit name from several methods makes them share one lock.
    /// </summary>
    public async Task ExecuteAsync(Func<Task> requestFunc, [CallerMemberName] string memberName = "")
    {
        var semaphore = _semaphoreProvider.Invoke(memberName);

        try
        {
            await semaphore!.WaitAsync();

            await requestFunc.Invoke();

            // The callback runs inside the lock, so the next caller waiting on the same semaphore
            // also waits for it to finish.
            if (_onRequestCompletedFunc != null)
            {
                await _onRequestCompletedFunc.Invoke();
            }
        }
        finally
        {
            semaphore!.Release();
        }
    }
}

/// <summary>
/// TCache is the cached shape, TRequestResult the network result and TOut the mapped output; the
/// class constraint lets ExecuteAsync return null to mean no data.
/// </summary>
public class RequestBuilder<TCache, TRequestResult, TOut>(Func<string, SemaphoreSlim?> semaphoreProvider, Func<bool> isInternetConnectedFunc) 
    where TOut : class
{
    private readonly Func<bool> _isInternetConnectedFunc = isInternetConnectedFunc;
    private readonly Func<string, SemaphoreSlim?> _semaphoreProvider = semaphoreProvider;
    
    private Func<Task<TCache?>>? _cacheRequestFunc;
    /// <summary>
    /// Receives cached data that may be null, so a supplied validator must handle null itself.
    /// </summary>
    private Func<TCache, bool>? _cacheValidationFunc;
    private Func<TCache, TOut>? _cacheToEntitiesMapperFunc;
    private Func<Task<TOut>>? _fallbackFunc;
    private Func<TRequestResult, Task>? _onRequestCompletedFunc;
    
    public RequestBuilder<TCache, TRequestResult, TOut> WithCacheRequest(
        Func<Task<TCache?>> cacheRequestFunc, 
        Func<TCache, TOut> cacheToEntitiesMapperFunc,
        Func<TCache, bool>? cacheValidationFunc = null)
    {
        // Both the loader and the mapper are required because GetMappedCachedData invokes them
        // with no null checks; only validation is optional.
        if (cacheRequestFunc == null || cacheToEntitiesMapperFunc == null)
        {
            throw new ArgumentNullException();
        }

        _cacheRequestFunc = cacheRequestFunc;
        _cacheToEntitiesMapperFunc = cacheToEntitiesMapperFunc;
        _cacheValidationFunc = cacheValidationFunc;
        return this;
    }

    public RequestBuilder<TCache, TRequestResult, TOut> WithFallback(Func<Task<TOut>> fallbackFunc)
    {
        if (fallbackFunc == null)
        {
            throw new ArgumentNullException();
        }
        
        _fallbackFunc = fallbackFunc;
        return this;
    }

    public RequestBuilder<TCache, TRequestResult, TOut> OnCompleted(Func<TRequestResult, Task> onRequestCompletedFunc)
    {
        _onRequestCompletedFunc = onRequestCompletedFunc;
        return this;
    }

    /// <summary>
    /// Steps in order: take the lock, try the cache unless ignoreCache is set, call requestFunc,
    /// run the completion callback on the raw result, then map it. A null network result returns
    /// null and skips both the callback and the mapper.
    /// </summary>
    public async Task<TOut?> ExecuteAsync(
        Func<Task<TRequestResult?>> requestFunc,
        Func<TRequestResult, TOut> dtoToEntityMapper, 
        [CallerMemberName] string memberName = "",
        bool ignoreCache = false)
    {
        var semaphore = _semaphoreProvider.Invoke(memberName);

        try
        {
            await semaphore!.WaitAsync();

            if (_cacheRequestFunc != null && !ignoreCache)
            {
                var cachedData = await GetMappedCachedData();

                // Any null from the cache path falls through to requestFunc, including an offline
                // miss when no fallback is set.
                if (cachedData != null)
                {
                    return cachedData;
                }
            }
            
            var requestData = await requestFunc.Invoke();

            if (requestData == null)
            {
                return null;
            }

            if (_onRequestCompletedFunc != null)
            {
                // Runs before mapping and inside the lock, so anything it writes to the cache is
                // visible to the next caller waiting on the same semaphore.
                await _onRequestCompletedFunc.Invoke(requestData);
            }

            return dtoToEntityMapper.Invoke(requestData);
        }
        finally
        {
            semaphore!.Release();
        }
    }

    /// <summary>
    /// Loads the cache, then branches on connectivity. Offline handling goes to
    /// GetDataInOfflineMode. Online, it returns mapped data when the validator accepts it, or, with
    /// no validator, when the data is non-null; otherwise it returns null and ExecuteAsync goes to
    /// the network.
    /// </summary>
    private async Task<TOut?> GetMappedCachedData()
    {
        var cachedData = await _cacheRequestFunc!.Invoke();

        if (!_isInternetConnectedFunc.Invoke())
        {
            return await GetDataInOfflineMode(cachedData);
        }
        
        // With a validator, the validator alone decides, even for null data; without one, any
        // non-null entry counts as usable.
        if (_cacheValidationFunc != null)
        {
            if (_cacheValidationFunc.Invoke(cachedData))
            {
                return _cacheToEntitiesMapperFunc!.Invoke(cachedData);
            }
            
        }
        else if (cachedData != null)
        {
            return _cacheToEntitiesMapperFunc!.Invoke(cachedData);
        }

        return null;
    }

    /// <summary>
    /// Uses the same acceptance rule as online mode, but a rejected or missing cache is replaced by
    /// the fallback's result instead of null. Example: offline, the validator rejects stale data
    /// and a fallback is set, so the fallback result is returned and requestFunc never runs.
    /// </summary>
    private async Task<TOut?> GetDataInOfflineMode(TCache? cachedData)
    {
        if (_cacheValidationFunc != null)
        {
            if (_cacheValidationFunc.Invoke(cachedData))
            {
                return _cacheToEntitiesMapperFunc!.Invoke(cachedData);
            }
        }
        else if (cachedData != null)
        {
            return _cacheToEntitiesMapperFunc!.Invoke(cachedData);
        }

        if (_fallbackFunc == null)
        {
            return null;
        }

        return await _fallbackFunc.Invoke();
    }
}
