/*
 * Drives a sharing popup whose text and actions come from the cloud API. Initialize records a
 * screen view, fetches share content with the cached token and copies its title and body into
 * bindable properties. Each of the three commands records a tap with its own purpose, then acts on
 * that content: it copies a link to the clipboard, opens the system share sheet, or shows a
 * components popup. The commands rely on Initialize having loaded content and otherwise stop after
 * tracking.
 */
using RenneDex.AppTracking;
using RenneDex.DataAccess.Models;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace RenneDex.Controls.ViewModels
{
    public class SharePopupViewModel
        : ViewModel
    {
        readonly IPopupService _popupService;
        readonly IDataCache _dataCache;
        readonly IEventService _eventService;

        readonly BranelinCloudAPI _cloudApi;
        ShareContentModel _shareContent;
        public SharePopupViewModel(IPopupService popupService, IDataCache dataCache, BranelinCloudAPI cloudApi, IEventService eventService)
        {
            _popupService = popupService;
            _dataCache = dataCache;
            _cloudApi = cloudApi;
            _eventService = eventService;

            CopyCommand = new AsyncCommand(ExecuteCopyLink);
            ShareCommand = new AsyncCommand(ExecuteShareLink);
            BodyCommand = new AsyncCommand(ExecuteBodyCommand);
        }

        public ICommand CopyCommand { get; }
        public ICommand ShareCommand { get; }
        public ICommand BodyCommand { get; }


        string _titleText;
        public string TitleText
        {
            get => _titleText;
            set => Set(ref _titleText, value);
        }


        string _bodyText;
        public string BodyText
        {
            get => _bodyText;
            set => Set(ref _bodyText, value);
        }


        public ShareContentModel ShareContent
        {
            get => _shareContent;
            set => Set(ref _shareContent, value);
        }

        public async Task Initialize()
        {
            // The screen-view event is sent before the fetch, so it is recorded even when the
            // fetch throws or returns nothing.
            _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>
            {
                ["screen"] = "sharing"
            });

            // A null result leaves TitleText and BodyText unchanged and makes every command return
            // right after tracking.
            ShareContent = await _cloudApi.GetAppSharing(_dataCache.Token);
            if(ShareContent is not null)
            {
                TitleText = _shareContent.Title;
                BodyText = _shareContent.Body;
            }
        }

        async Task ExecuteCopyLink()
        {
            // Tracking comes before the null check, so taps are counted even when no content has
            // loaded.
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "sharing",
                ["type"] = "button",
                ["purpose"] = "copy link"
            });

            if (ShareContent is null)
                return;

            await Clipboard.SetTextAsync(ShareContent.CopyContent);
        }

        async Task ExecuteShareLink()
        {
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "sharing",
                ["type"] = "button",
                ["purpose"] = "share via"
            });

            if (ShareContent is null)
                return;

            // Opens the platform share sheet through Xamarin.Essentials with the server-supplied
            // title and text.
            await Share.RequestAsync(new ShareTextRequest()
            {
                Title = ShareContent.ShareTitle,
                Text = ShareContent.ShareContent
            });
        }

        async Task ExecuteBodyCommand()
        {
            _eventService.TrackEvent("app_link_tapped", new Dictionary<string, object>
            {
                ["screen"] = "sharing",
                ["type"] = "button",
                ["purpose"] = "learn more"
            });
            if (ShareContent is null)
                return;
            // Shows the content's popup title and components through the popup service, passing a
            // fixed hex color string.
            await _popupService.ShowComponents(ShareContent.BodyPopupTitle, ShareContent.BodyPopupComponents, "#66000000");
        }
    }
}
