/*
 * Loads the user's sit-to-stand check-in results from the cloud API and exposes them for a line
 * chart: points, date and value ranges, the first and best results, and a target-zone band. Init
 * logs a screen-view event and keeps the y-axis and strip style passed in by the view. It wraps
 * the load in an activity popup that is hidden even if the load throws. Loading starts true and is
 * cleared only when a fetch finishes without throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.XamarinForms.Charts;
using RenneDex.AppTracking;
using RenneDex.DeviceInterface;
using RenneDex.Models.BranelinAPI;
using RenneDex.Services;
using Xamarin.Forms;

namespace RenneDex.ViewModels.TabbedContent
{
    public partial class ProgressViewModel : ViewModel
    {
        private readonly DataAccess.Services.IDataCache _dataCache;
        private readonly BranelinCloudAPI _cloudApi;
        private readonly IPopupService _popupService;
        private readonly IEventService _eventService;
        private readonly ILocaleService _localeService;
        /// <summary>
        /// Assigned by Init from the view's chart.
        /// </summary>
        private NumericAxisY _axisY;
        private StripStyle _axisYStripStyle;
        private bool _isDataAvailable;
        private bool _loading = true;
        private double _firstSession;
        private double _personalRecord;
        private DateTime _minimumSitToStandDate;
        private DateTime _maximumSitToStandDate;
        private double _minSitToStandValue;
        private double _maxSitToStandValue;
        private double _minSitToStandRangeValue;
        private double _maxSitToStandRangeValue;
        private string _axisXTitle;
        private string _axisXFormat;

        public bool IsDataAvailable
        {
            get => _isDataAvailable;
            set => Set(ref _isDataAvailable, value);
        }

        public bool Loading
        {
            get => _loading;
            set => Set(ref _loading, value);
        }

        public double FirstSession
        {
            get => _firstSession;
            set => Set(ref _firstSession, value);
        }

        public double PersonalRecord
        {
            get => _personalRecord;
            set => Set(ref _personalRecord, value);
        }

        /// <summary>
        /// Get-only, and cleared and refilled in place, so bindings always see the same collection
        /// instance.
        /// </summary>
        public ObservableCollection<LineDataItem> SitToStandData { get; } = new ObservableCollection<LineDataItem>();

        public DateTime MinimumSitToStandDate
        {
            get => _minimumSitToStandDate;
            set => Set(ref _minimumSitToStandDate, value);
        }

        public DateTime MaximumSitToStandDate
        {
            get => _maximumSitToStandDate;
            set => Set(ref _maximumSitToStandDate, value);
        }

        public double MinSitToStandValue
        {
            get => _minSitToStandValue;
            set => Set(ref _minSitToStandValue, value);
        }

        public double MaxSitToStandValue
        {
            get => _maxSitToStandValue;
            set => Set(ref _maxSitToStandValue, value);
        }

        public double MinSitToStandRangeValue
        {
            get => _minSitToStandRangeValue;
            set => Set(ref _minSitToStandRangeValue, value);
        }

        public double MaxSitToStandRangeValue
        {
            get => _maxSitToStandRangeValue;
            set => Set(ref _maxSitToStandRangeValue, value);
        }

        public string AxisXTitle
        {
            get => _axisXTitle;
            set => Set(ref _axisXTitle, value);
        }

        public string AxisXFormat
        {
            get => _axisXFormat;
            set => Set(ref _axisXFormat, value);
        }

        public ProgressViewModel(DataAccess.Services.IDataCache dataCache,
            IPopupService popupService,
            BranelinCloudAPI cloudApi,
            IEventService eventService)
        {
            _dataCache = dataCache;
            _popupService = popupService;
            _cloudApi = cloudApi;
            _eventService = eventService;
            // Unlike the other services, this one comes from DependencyService rather than the
            // constructor.
            _localeService = DependencyService.Get<ILocaleService>();
        }

        public async Task Init(NumericAxisY axisY, StripStyle stripStyle)
        {
            _eventService.TrackEvent("app_screen_viewed", new Dictionary<string, object>
            {
                ["screen"] = "progress",
                ["from"] = "home"
            });
            _axisY = axisY;
            _axisYStripStyle = stripStyle;

            await _popupService.ShowActivityPopup(false, false);
            try
            {
                await GetPersonalSitToStandResultsAsync();
            }
            finally
            {
                await _popupService.HideActivityPopup();
            }
        }

        /// <summary>
        /// Fills the chart with the user's sit-to-stand check-in results, oldest first, with the
        /// first and best results and the target zone.
        /// </summary>
        private async Task GetPersonalSitToStandResultsAsync()
        {
            // A null progress or null result list yields a null list. results?.Count > 0 is then
            // false, so IsDataAvailable is false and the chart stays empty.
            var progress = await _cloudApi.GetMeMicroEvalProgress(_dataCache.Token, PhysicalCheckInStandUp);
            var results = progress?.EvalResults?.OrderBy(r => r.TestTime).ToList();

            // Cleared before the check, so points from an earlier load disappear when the new
            // fetch returns nothing.
            SitToStandData.Clear();
            IsDataAvailable = results?.Count > 0;
            if (IsDataAvailable)
            {
                foreach (var result in results)
                {
                    SitToStandData.Add(new LineDataItem(result.TestTime.ToLocalTime(), result.Result));
                }

                // Server-supplied values win. The fallbacks read the sorted list: the earliest
                // result for the first session and the highest result for the record.
                FirstSession = progress.FirstResult ?? results[0].Result;
                PersonalRecord = progress.MaxResult ?? results.Max(r => r.Result);
                MinimumSitToStandDate = results[0].TestTime.ToLocalTime().Date;
                // The x range runs from midnight of the first result's day to midnight after the
                // last result's day. A last result at 15:00 therefore does not sit on the right
                // edge.
                MaximumSitToStandDate = results[results.Count - 1].TestTime.ToLocalTime().Date.AddDays(1);
                // A missing target-zone bound becomes 0.
                MinSitToStandRangeValue = progress.TargetZoneMinimum ?? 0;
                MaxSitToStandRangeValue = progress.TargetZoneMaximum ?? 0;
                MinSitToStandValue = 0;
                // The y axis leaves 2 units above the larger of the record and the zone top. A
                // record of 12 with a zone top of 15 gives 17, and a record of 20 with a zone top
                // of 10 gives 22.
                MaxSitToStandValue = Math.Max(PersonalRecord, MaxSitToStandRangeValue) + 2;
                AxisXFormat = "MMM d";
            }

            Loading = false;
        }
    }

    /// <summary>
    /// One chart point: a local test time and its result.
    /// </summary>
    public class LineDataItem
    {
        public DateTime Date { get; set; }
        public double Value { get; set; }

        public LineDataItem(DateTime date, double value)
        {
            Date = date;
            Value = value;
        }
    }
}
