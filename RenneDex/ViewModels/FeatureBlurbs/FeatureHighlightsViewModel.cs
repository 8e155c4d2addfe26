/*
 * Drives a paged walkthrough of the feature highlights handed to Init. RefreshView renders the
 * entry at the current index (headline, description, SVG or PNG image, and button layout) and
 * records its Id as viewed. Next and back move the index and re-render; Skip, or moving past the
 * last entry, pops the modal page. Unless the walkthrough was opened in review mode, closing
 * tracks an event with the viewed count and how the session ended, then saves the viewed Ids
 * through the feature flag service. Init must be called, and FeatureSvg and ScrollView assigned,
 * before RefreshView runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenneDex.AppTracking;
using RenneDex.Controls;
using RenneDex.Controls.ViewModels;
using RenneDex.DataAccess.Models.FeatureHighlight;
using RenneDex.DataAccess.Services;
using RenneDex.Services;
using RenneDex.Strings;

namespace RenneDex.ViewModels.FeatureBlurbs
{
    public class FeatureHighlightsViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// RefreshView invokes this with true for every entry except the first, so the host can
        /// show or hide its back arrow.
        /// </summary>
        public Action<bool> ShowBackArrow;
        private readonly IDataCache _dataCache;
        private readonly IFeatureFlagService _featureFlagService;
        private readonly IPopupService _popupService;
        private readonly IEventService _eventService;

        private IList<FeatureHighlights> _featureHighlights;
        /// <summary>
        /// Ids of entries actually rendered, with no duplicates. On skip, SaveViewedStatus adds the
        /// remaining Ids before saving.
        /// </summary>
        private readonly List<Guid> _highlightsViewed;
        /// <summary>
        /// Zero-based position in _featureHighlights. When Next makes it equal to Count, the
        /// walkthrough ends.
        /// </summary>
        private int _featureIndex;

        private bool _executing;
        /// <summary>
        /// Set by Init. When true, closing neither tracks an event nor saves viewed status.
        /// </summary>
        private bool _isReview;
        private bool _renderingDone;

        private string? _featureHeadline;
        private string? _featureDescription;
        private ImageSource? _featureImageSource;
        private bool _showPng;
        private bool _showSvg;
        private double _imageHeightRequest;
        private bool _skipIsVisible;

        private string? _nextText;
        private int _nextColumn;
        /// <summary>
        /// Starts at 4 to match the layout RefreshView uses for entries other than the last (column
        /// 4, span 4).
        /// </summary>
        private int _nextColumnSpan = 4;
        private bool _isNextVisible;

        public SVGControl FeatureSvg { get; set; }
        public BranelinScrollView ScrollView { get; set; }


        /// <summary>
        /// Busy flag shared by Skip and Next. Each write re-queries both commands, so neither can
        /// start while either one is running.
        /// </summary>
        private bool Executing
        {
            get => _executing;
            set
            {
                Set(ref _executing, value);
                (SkipCommand as AsyncCommand)?.ChangeCanExecute();
                (NextCommand as AsyncCommand)?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// False while RefreshView updates the bindings and true once the content is set.
        /// </summary>
        public bool RenderingDone
        {
            get => _renderingDone;
            set => Set(ref _renderingDone, value);
        }

        public string? FeatureHeadline
        {
            get => _featureHeadline;
            set => Set(ref _featureHeadline, value);
        }

        public string? FeatureDescription
        {
            get => _featureDescription;
            set => Set(ref _featureDescription, value);
        }

        public ImageSource? FeatureImageSource
        {
            get => _featureImageSource;
            set => Set(ref _featureImageSource, value);
        }

        public bool ShowPng
        {
            get => _showPng;
            set => Set(ref _showPng, value);
        }

        public bool ShowSvg
        {
            get => _showSvg;
            set => Set(ref _showSvg, value);
        }

        public double ImageHeightRequest
        {
            get => _imageHeightRequest;
            set => Set(ref _imageHeightRequest, value);
        }

        public bool SkipIsVisible
        {
            get => _skipIsVisible;
            set => Set(ref _skipIsVisible, value);
        }

        public string? NextText
        {
            get => _nextText;
            set => Set(ref _nextText, value);
        }

        public int NextColumnSpan
        {
            get => _nextColumnSpan;
            set => Set(ref _nextColumnSpan, value);
        }

        public int NextColumn
        {
            get => _nextColumn;
            set => Set(ref _nextColumn, value);
        }

        public bool IsNextVisible
        {
            get => _isNextVisible;
            set => Set(ref _isNextVisible, value);
        }

        public ICommand SkipCommand { get; set; }
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Steps back one entry and re-renders. RefreshView asks for the back arrow only when the
        /// index is not zero.
        /// </summary>
        public override async void OnBackClicked(object sender, EventArgs e)
        {
            _featureIndex--;
            await RefreshView();
        }

        public async Task ExecuteSkipCommandAsync()
        {
            Executing = true;
            try
            {
            // The event is tracked before SaveViewedStatus(true) marks every entry as viewed. So
            // countViewed reports only the entries actually rendered, while the saved list covers
            // all of them.
            if (!_isReview)
            {
                _eventService.TrackEvent("app_highlights_viewed",
                    new Dictionary<string, object> 
                        { 
                            { "countViewed", _highlightsViewed.Count },
                            { "sessionEnd", "skip" }
                        });

                await SaveViewedStatus(true);
            }
            // Executing is reset only after the pop completes, so both buttons stay disabled while
            // the modal closes.
            await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            finally
            {
                Executing = false;
            }
        }

        public async Task ExecuteNextCommandAsync()
        {
            Executing = true;
            try
            {

            _featureIndex++;
            // Example: with 3 entries, Next on index 2 makes the index 3, which equals Count, so
            // the walkthrough closes instead of rendering.
            if (_featureIndex >= _featureHighlights.Count)
            {
                if (!_isReview)
                {
                    _eventService.TrackEvent("app_highlights_viewed",
                        new Dictionary<string, object> 
                            { 
                                { "countViewed", _highlightsViewed.Count }, 
                                { "sessionEnd", "done" } 
                            });
                    await SaveViewedStatus();
                }
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                await RefreshView();
            }

            }
            finally
            {
                Executing = false;
            }
        }

        public FeatureHighlightsViewModel(IDataCache dataCache, IFeatureFlagService featureFlagService, IPopupService popupService, IEventService eventService)
        {
            _dataCache = dataCache;
            _featureFlagService = featureFlagService;
            _popupService = popupService;
            _eventService = eventService;
            _highlightsViewed = new List<Guid>();

            // Both commands share the Executing predicate, so running one disables the other.
            SkipCommand = new AsyncCommand(ExecuteSkipCommandAsync, () => !Executing);
            NextCommand = new AsyncCommand(ExecuteNextCommandAsync, () => !Executing);
        }

        /// <summary>
        /// Resets the index to zero but keeps _highlightsViewed, so Ids recorded after an earlier
        /// Init on the same instance remain.
        /// </summary>
        public void Init(IList<FeatureHighlights> featureHighlights, bool isReview = false)
        {
            _featureHighlights = featureHighlights;
            _featureIndex = 0;
            _isReview = isReview;
        }

        /// <summary>
        /// The activity popup is shown before any change and hidden only after the delay and scroll
        /// reset. When the index is not below Count, the bindings keep their old values, but the
        /// rendering flag, scroll and popup steps still run.
        /// </summary>
        public async Task RefreshView()
        {
            RenderingDone = false;
            await _popupService.ShowActivityPopup();
            if (_featureIndex < _featureHighlights.Count)
            {
                var featureId = _featureHighlights[_featureIndex].Id;
                if (!_highlightsViewed.Contains(featureId))
                {
                    _highlightsViewed.Add(featureId);
                }

                ShowBackArrow?.Invoke(_featureIndex != 0);

                FeatureHeadline = _featureHighlights[_featureIndex].Headline;
                FeatureDescription = _featureHighlights[_featureIndex].Description;

                var imageType = _featureHighlights[_featureIndex].ImageType;
                var imageData = _featureHighlights[_featureIndex].ImageBase64;

                // With empty image data, the previous image, visibility flags and height request
                // stay as they were.
                if (!string.IsNullOrEmpty(imageData))
                {
                    if (imageType == ImageType.Svg)
                    {
                        // The ImageBase64 string goes in as the tuple's second item, with a null
                        // list as the first.
                        FeatureSvg.SetSVG(new Tuple<List<string>, string>(null, imageData), SvgDataType.SvgImage, Color.Blue, true);
                        ShowPng = false;
                        ShowSvg = true;
                    }
                    else if (imageType == ImageType.Png)
                    {
                        // PNG data is decoded from base64 into a memory stream that the
                        // ImageSource factory returns. Input that is not valid base64 makes
                        // Convert.FromBase64String throw a FormatException.
                        var newStream = Convert.FromBase64String(imageData);
                        Stream ms = new MemoryStream(newStream);
                        FeatureImageSource = ImageSource.FromStream(() => ms);
                        ShowPng = true;
                        ShowSvg = false;
                    }

                    // Image height is a share of the display height: 25% on iOS and 15% elsewhere.
                    // For example, a 2400-pixel-high display gives 600 or 360.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ImageHeightRequest = DeviceDisplay.MainDisplayInfo.Height * 0.25;
                    }
                    else
                    {
                        ImageHeightRequest = DeviceDisplay.MainDisplayInfo.Height * 0.15;
                    }
                }

                IsNextVisible = true;

                // The last entry hides Skip, labels the button Done and widens it to column 1,
                // span 6. Other entries show Skip and place Next at column 4, span 4.
                if (_featureIndex == _featureHighlights.Count - 1)
                {
                    SkipIsVisible = false;
                    NextText = AppResources.FeatureHighlights_Done;
                    NextColumn = 1;
                    NextColumnSpan = 6;
                }
                else
                {
                    SkipIsVisible = true;
                    NextText = AppResources.FeatureHighlights_Next;
                    NextColumn = 4;
                    NextColumnSpan = 4;
                }
            }

            RenderingDone = true;

            // Waits half a second before scrolling to the top without animation and forcing the
            // scroll view to update.
            await Task.Delay(500);

            await ScrollView.ScrollView.ScrollToAsync(0, 0, false);
            ScrollView.ForceUpdate(0);

            await _popupService.HideActivityPopup();
        }

        private async Task SaveViewedStatus(bool skipped = false)
        {
            // On skip, entries never rendered are added, so the saved list contains every entry's
            // Id.
            if (skipped)
            {
                foreach (var highlight in _featureHighlights)
                {
                    if (!_highlightsViewed.Contains(highlight.Id))
                    {
                        _highlightsViewed.Add(highlight.Id);
                    }
                }
            }

            // Sends the whole viewed-Id list with the cached token.
            await _featureFlagService.PutFeatureHighlightsViewed(_dataCache.Token, _highlightsViewed);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {

        }
    }
}
