/*
 * Defines shared Polly retry policies for Flurl HTTP calls. Each handler logs the failure through
 * an IDebugService taken from the Polly context, tagged with the current user's id from an
 * IDataCache, then shows UI on the main thread. Connectivity failures retry without limit after a
 * no-internet popup. A 401 or 409 shows a session-timeout message, fires ReLogin and rethrows
 * instead of retrying. The wraps combine these, with the first policy listed as the outermost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Flurl.Http;
using RenneDex.AppTracking;
using RenneDex.DataAccess.Services;
using RenneDex.BranelinShared;
using RenneDex.StateMachine;
using RenneDex.Strings;
using RenneDex.ViewModels;
using Polly;
using Xamarin.Forms;

namespace RenneDex.Services.Polly
{
    public static class PollyConfig
    {
        /// <summary>
        /// Callers must put both keys into the Polly Context, because its indexer throws when a key
        /// is missing.
        /// </summary>
        public const string DataCacheKey = "DataCache";
        public const string EventServiceKey = "EventService";

        /// <summary>
        /// Statuses treated as transient, so NoInternetPolicy retries them instead of letting them
        /// surface.
        /// </summary>
        static readonly HttpStatusCode[] httpStatusCodesWorthRetrying =
        {
            HttpStatusCode.RequestTimeout, // 408
            HttpStatusCode.BadGateway, // 502
            HttpStatusCode.ServiceUnavailable, // 503
            HttpStatusCode.GatewayTimeout // 504
        };

        public static readonly global::Polly.Retry.AsyncRetryPolicy NoInternetPolicy =
            Policy.Handle<FlurlHttpException>(ex => {
                // A failure counts as connectivity when there is no response, the status is the
                // default value 0, or the status is in the transient list.
                return ex?.Call?.HttpResponseMessage == null
                    || ex?.Call?.HttpResponseMessage?.StatusCode == new HttpStatusCode()
                    || httpStatusCodesWorthRetrying.Contains(ex?.Call?.HttpResponseMessage?.StatusCode ?? new HttpStatusCode());
            })
            .RetryForeverAsync(async (exception, retryCount, context) =>
            {
                // When the entry is not an IDebugService, logging is skipped. A missing Me gives a
                // null USERID rather than an error.
                if (context[EventServiceKey] is IDebugService debugTracking)
                    debugTracking.TrackError(exception, new Dictionary<string, string>
                    {
                        ["USERID"] = (context[DataCacheKey] as IDataCache)?.Me?.Id
                    });

                // The popup is awaited before the handler returns, so the next attempt starts only
                // after it completes. With no limit, each failure shows it again.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await AutoFacResolver.Resolve<IPopupService>().ShowNoInternet(InternetConnectionViewModel.LocalState.DuringSave);
                });
            });

        public static readonly global::Polly.Retry.AsyncRetryPolicy UnauthorizedPolicy =
            Policy.Handle<FlurlHttpException>(ex => ex?.Call?.HttpResponseMessage?.StatusCode == HttpStatusCode.Unauthorized)
            .RetryAsync(1, async (exception, retryCount, context) =>
                {
                    if (context[EventServiceKey] is IDebugService debugTracking)
                        debugTracking.TrackError(exception, new Dictionary<string, string>
                        {
                            ["USERID"] = (context[DataCacheKey] as IDataCache)?.Me?.Id
                    });

                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await AutoFacResolver.Resolve<IPopupService>().DisplayMessage(AppResources.Checkin_ErrorTitle, AppResources.BranelinAPI_SessionTimeout, null, AppResources.Checkin_ErrorCancelButton, false)
                        .ConfigureAwait(true);

                        // This runs only after the message is dismissed, so the user sees the
                        // timeout before the state machine moves to re-login.
                        await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.ReLogin)
                        .ConfigureAwait(true);

                        // Rethrow so Api layer can process this exception
                        throw exception;
                    });
                }
            );

        /// <summary>
        /// A 409 Conflict is handled exactly like a 401: the same message, a ReLogin, then a
        /// rethrow.
        /// </summary>
        public static readonly global::Polly.Retry.AsyncRetryPolicy SessionClosedPolicy =
            Policy.Handle<FlurlHttpException>(ex => ex?.Call?.HttpResponseMessage?.StatusCode == System.Net.HttpStatusCode.Conflict)
            .RetryAsync(1, async (exception, retryCount, context) =>
            {
                if (context[EventServiceKey] is IDebugService debugTracking)
                    debugTracking.TrackError(exception, new Dictionary<string, string>
                    {
                        ["USERID"] = (context[DataCacheKey] as IDataCache)?.Me?.Id
                    });

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await AutoFacResolver.Resolve<IPopupService>().DisplayMessage(AppResources.Checkin_ErrorTitle, AppResources.BranelinAPI_SessionTimeout, null, AppResources.Checkin_ErrorCancelButton, false)
                        .ConfigureAwait(true);

                    await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.ReLogin)
                        .ConfigureAwait(true);

                    // Rethrow so Api layer can process this exception
                    throw exception;
                });
            }
            );

        /// <summary>
        /// UnauthorizedPolicy is the outer layer, so a 401 that escapes NoInternetPolicy still
        /// reaches its handler.
        /// </summary>
        public static readonly global::Polly.Wrap.AsyncPolicyWrap NoInternetOrUnauthorizedPolicy =
            Policy.WrapAsync(UnauthorizedPolicy, NoInternetPolicy);

        /// <summary>
        /// SessionClosedPolicy is innermost, so a 409 is handled before the outer policies. Its
        /// rethrown exception then passes outward through them.
        /// </summary>
        public static readonly global::Polly.Wrap.AsyncPolicyWrap BranelinSessionPostPolicies =
            Policy.WrapAsync(UnauthorizedPolicy, NoInternetPolicy, SessionClosedPolicy);
        
    }
}
