/*
 * Reloads saved login settings, makes sure a working access token is cached, then asks the server
 * for the user's training states and installs the rebuilt flow into the main state machine. All of
 * this runs in one handler each time the refresh state machine raises OnRefreshState, and the
 * injected data cache carries the password, token and flags between steps. If no new flow could be
 * built, the user picks between firing Retry on the refresh sub-machine and logging out through
 * ReLogin on the main machine. Disposing the view model detaches the handler.
 */
using System;
using System.Threading.Tasks;
using RenneDex.StateMachine;
using RenneDex.BranelinShared;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.ViewModels;
using RenneDex.Strings;
using RenneDex.Models.BranelinAPI;
using RenneDex.Repositories;
using RenneDex.AppTracking;

namespace RenneDex.ViewModels
{
    /// <summary>
    /// ViewModel for Refresh Page
    /// </summary>
    public class RefreshViewModel : ViewModel, IDisposable
    {
        private readonly RefreshStateMachine refreshStateMachine;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IDataCache _dataCache;
        private readonly IPopupService _popupService;
        private readonly IEventService _eventService;

        /// <summary>
        /// Constructor #1
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="branelinCloudApi"></param>
        /// <param name="dataCache"></param>
        /// <param name="popupService"></param>
        /// <param name="eventService"></param>
        public RefreshViewModel(RefreshStateMachine stateMachine
                                , BranelinCloudAPI branelinCloudApi
                                , IDataCache dataCache
                                , IPopupService popupService
                                , IEventService eventService)
        {
            _cloudApi = branelinCloudApi;
            _dataCache = dataCache;
            _popupService = popupService;
            _eventService = eventService;

            if (stateMachine != null)
            {
                stateMachine.OnRefreshState += StateMachine_OnRefreshState;
                refreshStateMachine = stateMachine;
            }
        }

        /// <summary>
        /// The steps run in order: settings, token, states, then install or prompt. Every await
        /// except the token request resumes on the captured context, so later steps and popups
        /// continue there.
        /// </summary>
        private async void StateMachine_OnRefreshState(object sender, EventArgs e)
        {
            // Stays false unless the server returned a definition and the builder turned it into a
            // machine, so either null result leads to the retry or logout prompt.
            bool bNewStates = false;

            // The activity popup covers all the network work and is hidden before any prompt is
            // shown.
            await _popupService.ShowActivityPopup(false, false);

            // Step 1 - Fetch user from database
            string username = "";
            // If no settings are stored, the username stays empty and the cache keeps whatever
            // password and token it already held.
            var setting = await AutoFacResolver.Resolve<BranelinRepository>().GetSettingsAsync().ConfigureAwait(true);
            if (setting != null)
            {
                username = setting.Username;
                _dataCache.Password = setting.Password;
                _dataCache.Token = setting.Token;
                HttpServiceUtils.APILocation = setting.Location;
                AutoFacResolver.Resolve<BranelinCloudAPI>().SetApiUrl(setting.LocationServer);
                // Casts the stored target server value to the ApiTarget enum.
                HttpServiceUtils.CurrentApiServer = (HttpServiceUtils.ApiTarget)setting.TargetServer;
            }

            // Step 2 - Get current API Token and save it
            {
                // Requests a new token only when the cached one fails the auth check. A null or
                // non-200 reply leaves the old token in the cache, and step 3 still uses it.
                if (!await _cloudApi.IsAuthStatusSuccessAsync(_dataCache.Token).ConfigureAwait(true))
                {
                    AccessToken token = await _cloudApi.GetApiTokenAsync(username, _dataCache.Password);
                    if (token != null)
                    {
                        if (token.StatusCode == 200)
                        {
                            // Prefers Accesstoken and falls back to Token when it is null.
                            _dataCache.Token = token.Accesstoken ?? token.Token;
                            _dataCache.RefreshToken = token.RefreshToken;
                            // Expiry is counted from now. With ExpiresIn of 1800 the token expires
                            // in 30 minutes, and with no value it defaults to 3600 seconds, one
                            // hour.
                            _dataCache.TokenExpires = DateTime.Now.AddSeconds((token.ExpiresIn == null) ? 3600 : (int)token.ExpiresIn);
                        }
                    }
                }

                // Step 3 - Get Updated States from the Server
                var stateDefinition = await _cloudApi.GetMeTrainingStatesAsync(_dataCache.Token).ConfigureAwait(true);

                if (stateDefinition != null)
                {
                    var oNewStates = StateMachineBuilder.BuildStateMachine(stateDefinition);

                    if (oNewStates != null)
                    {
                        bNewStates = true;
                        _dataCache.HaveNewStateMachine = true;
                        // Swaps the rebuilt states into the main state machine, passing the cache
                        // and this view model along.
                        AutoFacResolver.Resolve<BranelinStateMachine>().UpdateStateMachine(oNewStates, _dataCache, this);
                    }
                }
            }

            await _popupService.HideActivityPopup();

            // Checking for new states. If the Server failed we still have old state machine, so don't need to say we have an error
            // Refresh has to succeed this time

            if (!bNewStates)
            {
                // A true result is taken as the retry choice and false as logout.
                if (await _popupService.DisplayMessage("", AppResources.Refresh_Error, AppResources.Refresh_ErrorRetry, AppResources.Refresh_ErrorLogout, false).ConfigureAwait(true))
                {
                    await refreshStateMachine.SubMachineStates.Fire(RefreshStateMachine.RefreshStateEvent.Retry).ConfigureAwait(true);
                }
                else
                {
                    // Logout clears the token, marks the session logged out and drops the
                    // new-machine flag before the main machine is sent back to login.
                    _dataCache.Token = null;
                    _dataCache.LoggedOut = true;
                    _dataCache.HaveNewStateMachine = false;
                    await AutoFacResolver.Resolve<BranelinStateMachine>().Branelin.Fire(NTAStateEnums.StateEvent.ReLogin).ConfigureAwait(true);
                }
            }
        }


        #region IDisposable Support
        /// <summary>
        /// Releases the event handlers
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && refreshStateMachine != null)
            {
                // Detaching the handler stops the refresh state machine from calling into this
                // view model after disposal.
                refreshStateMachine.OnRefreshState -= StateMachine_OnRefreshState;
            }
        }

        /// <summary>
        /// Dispose handlers
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
