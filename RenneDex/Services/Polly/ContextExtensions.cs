using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;

namespace Polly
{
    /// <summary>
    /// Puts the services the policies read (PollyConfig.EventServiceKey, DataCacheKey) into a Polly Context.
    /// </summary>
    public static class ContextExtensions
    {
        public static Context AddEventService(this Context context, IDebugService debugService)
        {
            context[RenneDex.Services.Polly.PollyConfig.EventServiceKey] = debugService;
            return context;
        }

        public static Context AddDataCache(this Context context, IDataCache dataCache)
        {
            context[RenneDex.Services.Polly.PollyConfig.DataCacheKey] = dataCache;
            return context;
        }
    }
}
