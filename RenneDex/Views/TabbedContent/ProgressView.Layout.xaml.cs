/*
 * Builds the progress screen in code: local chart styles, then a scroll view showing either
 * sit-to-stand stats with a DevExpress chart or an empty state, chosen by IsDataAvailable.
 */
using RenneDex.Controls;
using RenneDex.Services;
using RenneDex.Strings;
using RenneDex.ViewModels.TabbedContent;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dxc = DevExpress.XamarinForms.Charts;

namespace RenneDex.Views.TabbedContent
{
    public partial class ProgressView : ContentView
    {
        private SVGControl InfoIcon, EmptyIcon;
        private Dxc.NumericAxisY AxisY;
        private DefaultBranelinLabel HeadlineText, DescriptionText;

        private void InitializeComponent()
        {
            SetValue(NavigationPage.HasNavigationBarProperty, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = GetResource<Color>("view_background");

            // Local resources
            Resources.Add("BoolInverterConverter", new BoolInverterConverter());
            Resources.Add("MarkerSize", 15);

            var chartMarkerStyle = new Dxc.MarkerStyle
            {
                Fill = GetResource<Color>("BranelinEmeraldE400"),
                Stroke = GetResource<Color>("BranelinEmeraldE400")
            };
            chartMarkerStyle.SetValue(Dxc.MarkerStyle.StrokeThicknessProperty, 4f);
            Resources.Add("ChartMarkerStyle", chartMarkerStyle);

            var chartLineStyle = new Dxc.LineSeriesStyle
            {
                MarkerSize = GetResource<int>("MarkerSize"),
                Stroke = GetResource<Color>("BranelinEmeraldE400"),
                MarkerStyle = GetResource<Dxc.MarkerStyle>("ChartMarkerStyle")
            };
            Resources.Add("ChartLineStyle", chartLineStyle);

            var chartTextStyle = new Dxc.TextStyle();
            chartTextStyle.SetValue(Dxc.TextStyle.SizeProperty, 16f);
            chartTextStyle.SetValue(Dxc.TextStyle.ColorProperty, Color.Black);
            Resources.Add("ChartTextStyle", chartTextStyle);

            var chartSeriesLabelStyle = new Dxc.SeriesLabelStyle
            {
                TextStyle = GetResource<Dxc.TextStyle>("ChartTextStyle")
            };
            Resources.Add("ChartSeriesLabelStyle", chartSeriesLabelStyle);

            var chartTitleStyle = new Dxc.TitleStyle
            {
                TextStyle = GetResource<Dxc.TextStyle>("ChartTextStyle")
            };
            Resources.Add("ChartTitleStyle", chartTitleStyle);

            var chartAxisStyle = new Dxc.AxisStyle();
            chartAxisStyle.SetValue(Dxc.AxisStyle.LineColorProperty, Color.FromRgb(199, 195, 197));
            chartAxisStyle.SetValue(Dxc.AxisStyle.MajorGridlinesVisibleProperty, Dxc.DefaultBoolean.False);
            chartAxisStyle.SetValue(Dxc.AxisStyle.MinorGridLinesVisibleProperty, Dxc.DefaultBoolean.False);
            chartAxisStyle.SetValue(Dxc.AxisStyle.LineThicknessProperty, 2f);
            Resources.Add("ChartAxisStyle", chartAxisStyle);

            var chartAxisLabelStyle = new Dxc.AxisLabelStyle
            {
                TextStyle = GetResource<Dxc.TextStyle>("ChartTextStyle")
            };
            Resources.Add("ChartAxisLabelStyle", chartAxisLabelStyle);

            var stripStyle = new Dxc.StripStyle
            {
                Fill = GetResource<Color>("BranelinEmeraldE50")
            };
            Resources.Add("StripStyle", stripStyle);

            // Scroll container
            var scrollView = new BranelinScrollView();
            scrollView.SetBinding(IsVisibleProperty, new Binding("Loading", converter: GetResource<IValueConverter>("BoolInverterConverter")));

            // Progress content
            var progressStack = new StackLayout
            {
                Margin = new Thickness(15)
            };
            progressStack.SetBinding(IsVisibleProperty, new Binding("IsDataAvailable"));

            var titleLabel = new Label
            {
                Text = AppResources.ProgressScreen_SitToStands,
                Style = GetResource<Style>("TitleStyleBlackText"),
                TextColor = GetResource<Color>("GreyScale_Grey_G500"),
                FontSize = 22,
                MaxLines = 2,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 10, 0, 0)
            };
            progressStack.Children.Add(titleLabel);

            // Info note
            var infoFrame = new Frame
            {
                BorderColor = Color.Transparent,
                Margin = new Thickness(0, 10),
                Padding = new Thickness(15),
                HasShadow = false,
                BackgroundColor = GetResource<Color>("SystemBlueB50")
            };
            var infoGrid = new Grid();
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8.8, GridUnitType.Star) });

            var infoIcon = new SVGControl
            {
                AutomationId = "InfoIcon",
                Margin = new Thickness(6, 6, 10, 10),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            infoGrid.Children.Add(infoIcon);

            var infoMessageLabel = new Label
            {
                Text = AppResources.ProgressScreen_SitToStands_Message,
                TextColor = GetResource<Color>("GreyScale_Grey_G500"),
                FontSize = 20,
                FontAttributes = FontAttributes.None,
                FontFamily = "RegularFont",
                LineHeight = 1.2,
                Margin = new Thickness(0, 2, 6, 6)
            };
            Grid.SetColumn(infoMessageLabel, 1);
            infoGrid.Children.Add(infoMessageLabel);

            infoFrame.Content = infoGrid;
            progressStack.Children.Add(infoFrame);

            // First session and personal record
            var statsFrame = new Frame
            {
                BorderColor = Color.Transparent,
                Margin = new Thickness(0),
                Padding = new Thickness(20),
                HasShadow = false,
                BackgroundColor = Color.White
            };
            var statsGrid = new Grid();
            statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4.5, GridUnitType.Star) });
            statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.04, GridUnitType.Star) });
            statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.46, GridUnitType.Star) });

            var firstSessionStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center
            };
            firstSessionStack.Children.Add(new Label
            {
                Text = AppResources.ProgressScreen_FirstSession,
                TextColor = GetResource<Color>("GreyScale_Grey_G200"),
                FontFamily = "RegularFont",
                FontSize = 20
            });
            var firstSessionValueLabel = new Label
            {
                TextColor = GetResource<Color>("GreyScale_Grey_G500"),
                FontFamily = "BoldFont",
                FontSize = 22,
                Margin = new Thickness(0, -8, 0, 0)
            };
            firstSessionValueLabel.SetBinding(Label.TextProperty, new Binding("FirstSession"));
            firstSessionStack.Children.Add(firstSessionValueLabel);
            statsGrid.Children.Add(firstSessionStack);

            var separator = new BoxView
            {
                BackgroundColor = GetResource<Color>("BranelinEmeraldE75")
            };
            Grid.SetColumn(separator, 1);
            statsGrid.Children.Add(separator);

            var personalRecordStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(personalRecordStack, 2);
            personalRecordStack.Children.Add(new Label
            {
                Text = AppResources.ProgressScreen_PersonalRecord,
                TextColor = GetResource<Color>("GreyScale_Grey_G200"),
                FontFamily = "RegularFont",
                FontSize = 20
            });
            var personalRecordValueLabel = new Label
            {
                TextColor = GetResource<Color>("GreyScale_Grey_G500"),
                FontFamily = "BoldFont",
                FontSize = 22,
                Margin = new Thickness(0, -8, 0, 0)
            };
            personalRecordValueLabel.SetBinding(Label.TextProperty, new Binding("PersonalRecord"));
            personalRecordStack.Children.Add(personalRecordValueLabel);
            statsGrid.Children.Add(personalRecordStack);

            statsFrame.Content = statsGrid;
            progressStack.Children.Add(statsFrame);

            // Chart
            var chartFrame = new Frame
            {
                BorderColor = Color.Transparent,
                Margin = new Thickness(0, 10),
                Padding = new Thickness(15),
                HasShadow = false,
                BackgroundColor = Color.White
            };
            var chartGrid = new Grid();
            chartGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            chartGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(250) });
            chartGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var chartTitleLabel = new Label
            {
                Text = AppResources.Progress_SitToStand_Chart_Title,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(chartTitleLabel, 0);
            chartGrid.Children.Add(chartTitleLabel);

            var chart = new Dxc.ChartView();
            Grid.SetRow(chart, 1);

            var lineSeries = new Dxc.LineSeries();
            lineSeries.SetValue(Dxc.LineSeries.MarkersVisibleProperty, true);
            lineSeries.Style = GetResource<Dxc.LineSeriesStyle>("ChartLineStyle");

            var dataAdapter = new Dxc.SeriesDataAdapter();
            dataAdapter.SetBinding(Dxc.DataSourceAdapterBase.DataSourceProperty, new Binding("SitToStandData"));
            dataAdapter.SetValue(Dxc.SeriesDataAdapter.ArgumentDataMemberProperty, "Date");
            dataAdapter.ValueDataMembers.Add(new Dxc.ValueDataMember
            {
                Type = Dxc.ValueType.Value,
                Member = "Value"
            });
            lineSeries.SetValue(Dxc.XYSeries.DataProperty, dataAdapter);

            var seriesLabel = new Dxc.MarkerSeriesLabel
            {
                Style = GetResource<Dxc.SeriesLabelStyle>("ChartSeriesLabelStyle")
            };
            lineSeries.SetValue(Dxc.LineSeries.LabelProperty, seriesLabel);
            chart.Series.Add(lineSeries);

            // Y axis
            var axisY = new Dxc.NumericAxisY();
            axisY.SetValue(Dxc.NumericAxisY.AlwaysShowZeroLevelProperty, false);
            axisY.Style = GetResource<Dxc.AxisStyle>("ChartAxisStyle");

            var axisYTitle = new Dxc.AxisTitle();
            axisYTitle.SetValue(Dxc.TitleBase.TextProperty, AppResources.Progress_SitToStand_Chart_AxisY);
            axisYTitle.Style = GetResource<Dxc.TitleStyle>("ChartTitleStyle");
            axisY.SetValue(Dxc.AxisBase.TitleProperty, axisYTitle);

            var axisYRange = new Dxc.NumericRange();
            axisYRange.SetBinding(Dxc.NumericRange.MinProperty, new Binding("MinSitToStandValue"));
            axisYRange.SetBinding(Dxc.NumericRange.MaxProperty, new Binding("MaxSitToStandValue"));
            axisY.SetValue(Dxc.NumericAxisY.RangeProperty, axisYRange);

            var targetZoneLine = new Dxc.NumericConstantLine();
            targetZoneLine.SetBinding(Dxc.NumericConstantLine.AxisValueProperty, new Binding("MinSitToStandRangeValue"));
            targetZoneLine.SetValue(Dxc.ConstantLineBase.VisibleInLegendProperty, false);
            targetZoneLine.SetValue(Dxc.ConstantLineBase.ShowBehindProperty, true);

            var targetZoneTitle = new Dxc.ConstantLineTitle();
            targetZoneTitle.SetValue(Dxc.TitleBase.TextProperty, AppResources.Progress_SitToStand_Chart_TargetZone);
            targetZoneTitle.SetValue(Dxc.ConstantLineTitle.AlignmentProperty, Dxc.ConstantLineTitleAlignment.Far);
            targetZoneTitle.Style = GetResource<Dxc.TitleStyle>("ChartTitleStyle");
            targetZoneLine.SetValue(Dxc.ConstantLineBase.TitleProperty, targetZoneTitle);

            var targetZoneLineStyle = new Dxc.ConstantLineStyle();
            targetZoneLineStyle.SetValue(Dxc.ConstantLineStyle.StrokeProperty, Color.Transparent);
            targetZoneLine.SetValue(Dxc.ConstantLineBase.StyleProperty, targetZoneLineStyle);

            axisY.ConstantLines.Add(targetZoneLine);
            chart.SetValue(Dxc.ChartView.AxisYProperty, axisY);

            // X axis
            var axisX = new Dxc.DateTimeAxisX();
            axisX.Style = GetResource<Dxc.AxisStyle>("ChartAxisStyle");

            var axisXTitle = new Dxc.AxisTitle();
            axisXTitle.SetBinding(Dxc.TitleBase.TextProperty, new Binding("AxisXTitle"));
            axisXTitle.Style = GetResource<Dxc.TitleStyle>("ChartTitleStyle");
            axisX.SetValue(Dxc.AxisBase.TitleProperty, axisXTitle);

            var axisXRange = new Dxc.DateTimeRange();
            axisXRange.SetBinding(Dxc.DateTimeRange.VisualMinProperty, new Binding("MinimumSitToStandDate"));
            axisXRange.SetBinding(Dxc.DateTimeRange.VisualMaxProperty, new Binding("MaximumSitToStandDate"));
            axisX.SetValue(Dxc.DateTimeAxisX.RangeProperty, axisXRange);

            var axisXLabel = new Dxc.AxisLabel();
            axisXLabel.SetBinding(Dxc.AxisLabel.TextFormatProperty, new Binding("AxisXFormat"));
            axisXLabel.Style = GetResource<Dxc.AxisLabelStyle>("ChartAxisLabelStyle");
            axisX.SetValue(Dxc.AxisBase.LabelProperty, axisXLabel);

            chart.SetValue(Dxc.ChartView.AxisXProperty, axisX);

            chartGrid.Children.Add(chart);
            chartFrame.Content = chartGrid;
            progressStack.Children.Add(chartFrame);

            scrollView.ScrollableContent.Add(progressStack);

            // Empty state
            var emptyStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            emptyStack.SetBinding(IsVisibleProperty, new Binding("IsDataAvailable", converter: GetResource<IValueConverter>("BoolInverterConverter")));

            var emptyIcon = new SVGControl
            {
                AutomationId = "EmptyIcon",
                Margin = new Thickness(20, 30, 20, 15),
                HeightRequest = 100
            };
            emptyStack.Children.Add(emptyIcon);

            var headlineText = new DefaultBranelinLabel
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.Progress_NoData_Header,
                Style = GetResource<Style>("BlurbSubHeader")
            };
            emptyStack.Children.Add(headlineText);

            var descriptionText = new DefaultBranelinLabel
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.Progress_NoData_Text,
                Margin = new Thickness(25, 0),
                Style = GetResource<Style>("BlurbText")
            };
            emptyStack.Children.Add(descriptionText);

            scrollView.ScrollableContent.Add(emptyStack);

            InfoIcon = infoIcon;
            AxisY = axisY;
            EmptyIcon = emptyIcon;
            HeadlineText = headlineText;
            DescriptionText = descriptionText;

            Content = scrollView;
        }

        /// <summary>
        /// Looks in local Resources, then the application's. A missing key or no application yields
        /// default(T), and a value of another type throws on the cast.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources.TryGetValue(key, out object value)
                || (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)))
            {
                return (T)value;
            }

            return default(T);
        }
    }
}
