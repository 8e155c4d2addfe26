// Stand-in for DevExpress.XamarinForms.Charts: the chart types ProgressView builds in code (a chart view with line
// series, numeric and date-time axes, titles, labels, ranges, constant lines and their styles) and Initializer.Init.
// A chart keeps its series; a series' data adapter reads its points (argument, value) from the bound data source.
// Chart elements take the binding context of the chart they belong to, so their bindings resolve.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Charts
{
    /// <summary>
    /// Imitates the chart object model as plain bindable objects. Each element derives from
    /// ChartNode, whose properties are made through Create, so any element assigned to one is given
    /// its holder's binding context. A change of binding context is passed on to every element
    /// found through the type's static BindableProperty fields and its collections. ChartView does
    /// the same for its axes and series, so bindings set on nested titles, ranges or data adapters
    /// resolve against the view's context. A series' points are read by reflection from its
    /// adapter's data source.
    /// </summary>
    public static class Initializer
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Only sets IsInitialized here, whereas the library's Init prepares the charts for
        /// rendering on the platform.
        /// </summary>
        public static void Init() => IsInitialized = true;
    }

    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }

    public enum ConstantLineTitleAlignment
    {
        Near,
        Center,
        Far
    }

    public enum ValueType
    {
        Value,
        High,
        Low,
        Open,
        Close,
        Weight
    }

    public abstract class ChartNode : BindableObject
    {
        internal static BindableProperty Create<TOwner, TValue>(string name, TValue defaultValue = default) =>
            BindableProperty.Create(name, typeof(TValue), typeof(TOwner), defaultValue,
                propertyChanged: (b, o, n) => ((ChartNode)b).Adopt(n));

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in Children())
                SetInheritedBindingContext(child, BindingContext);
        }

        internal void Adopt(object child)
        {
            if (child is BindableObject element)
                SetInheritedBindingContext(element, BindingContext);
        }

        // Every chart element this one holds: in its bindable properties and its collections.
        IEnumerable<BindableObject> Children() =>
            GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)
                .Where(f => f.FieldType == typeof(BindableProperty))
                .Select(f => GetValue((BindableProperty)f.GetValue(null)))
                .Concat(Collections().SelectMany(c => c.Cast<object>()))
                .OfType<BindableObject>();

        internal virtual IEnumerable<IEnumerable> Collections() => Enumerable.Empty<IEnumerable>();
    }

    // Styles
    public class TextStyle : ChartNode
    {
        public static readonly BindableProperty SizeProperty = Create<TextStyle, float>(nameof(Size), 14f);
        public static readonly BindableProperty ColorProperty = Create<TextStyle, Color>(nameof(Color), Color.Default);

        public float Size { get => (float)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class MarkerStyle : ChartNode
    {
        public static readonly BindableProperty FillProperty = Create<MarkerStyle, Color>(nameof(Fill), Color.Default);
        public static readonly BindableProperty StrokeProperty = Create<MarkerStyle, Color>(nameof(Stroke), Color.Default);
        public static readonly BindableProperty StrokeThicknessProperty = Create<MarkerStyle, float>(nameof(StrokeThickness), 1f);

        public Color Fill { get => (Color)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public float StrokeThickness { get => (float)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
    }

    public class LineSeriesStyle : ChartNode
    {
        public static readonly BindableProperty MarkerSizeProperty = Create<LineSeriesStyle, double>(nameof(MarkerSize), 8d);
        public static readonly BindableProperty StrokeProperty = Create<LineSeriesStyle, Color>(nameof(Stroke), Color.Default);
        public static readonly BindableProperty MarkerStyleProperty = Create<LineSeriesStyle, MarkerStyle>(nameof(MarkerStyle));

        public double MarkerSize { get => (double)GetValue(MarkerSizeProperty); set => SetValue(MarkerSizeProperty, value); }
        public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public MarkerStyle MarkerStyle { get => (MarkerStyle)GetValue(MarkerStyleProperty); set => SetValue(MarkerStyleProperty, value); }
    }

    public abstract class TextElementStyle : ChartNode
    {
        public static readonly BindableProperty TextStyleProperty = Create<TextElementStyle, TextStyle>(nameof(TextStyle));

        public TextStyle TextStyle { get => (TextStyle)GetValue(TextStyleProperty); set => SetValue(TextStyleProperty, value); }
    }

    public class SeriesLabelStyle : TextElementStyle
    {
    }

    public class TitleStyle : TextElementStyle
    {
    }

    public class AxisLabelStyle : TextElementStyle
    {
    }

    public class AxisStyle : ChartNode
    {
        public static readonly BindableProperty LineColorProperty = Create<AxisStyle, Color>(nameof(LineColor), Color.Default);
        public static readonly BindableProperty LineThicknessProperty = Create<AxisStyle, float>(nameof(LineThickness), 1f);
        public static readonly BindableProperty MajorGridlinesVisibleProperty = Create<AxisStyle, DefaultBoolean>(nameof(MajorGridlinesVisible));
        public static readonly BindableProperty MinorGridLinesVisibleProperty = Create<AxisStyle, DefaultBoolean>(nameof(MinorGridLinesVisible));

        public Color LineColor { get => (Color)GetValue(LineColorProperty); set => SetValue(LineColorProperty, value); }
        public float LineThickness { get => (float)GetValue(LineThicknessProperty); set => SetValue(LineThicknessProperty, value); }
        public DefaultBoolean MajorGridlinesVisible { get => (DefaultBoolean)GetValue(MajorGridlinesVisibleProperty); set => SetValue(MajorGridlinesVisibleProperty, value); }
        public DefaultBoolean MinorGridLinesVisible { get => (DefaultBoolean)GetValue(MinorGridLinesVisibleProperty); set => SetValue(MinorGridLinesVisibleProperty, value); }
    }

    public class StripStyle : ChartNode
    {
        public static readonly BindableProperty FillProperty = Create<StripStyle, Color>(nameof(Fill), Color.Default);

        public Color Fill { get => (Color)GetValue(FillProperty); set => SetValue(FillProperty, value); }
    }

    public class ConstantLineStyle : ChartNode
    {
        public static readonly BindableProperty StrokeProperty = Create<ConstantLineStyle, Color>(nameof(Stroke), Color.Default);

        public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
    }

    // Titles and labels
    public abstract class TitleBase : ChartNode
    {
        public static readonly BindableProperty TextProperty = Create<TitleBase, string>(nameof(Text));
        public static readonly BindableProperty StyleProperty = Create<TitleBase, TitleStyle>(nameof(Style));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public TitleStyle Style { get => (TitleStyle)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    public class AxisTitle : TitleBase
    {
    }

    public class ConstantLineTitle : TitleBase
    {
        public static readonly BindableProperty AlignmentProperty = Create<ConstantLineTitle, ConstantLineTitleAlignment>(nameof(Alignment));

        public ConstantLineTitleAlignment Alignment { get => (ConstantLineTitleAlignment)GetValue(AlignmentProperty); set => SetValue(AlignmentProperty, value); }
    }

    public class AxisLabel : ChartNode
    {
        public static readonly BindableProperty TextFormatProperty = Create<AxisLabel, string>(nameof(TextFormat));
        public static readonly BindableProperty StyleProperty = Create<AxisLabel, AxisLabelStyle>(nameof(Style));

        public string TextFormat { get => (string)GetValue(TextFormatProperty); set => SetValue(TextFormatProperty, value); }
        public AxisLabelStyle Style { get => (AxisLabelStyle)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    public class MarkerSeriesLabel : ChartNode
    {
        public static readonly BindableProperty StyleProperty = Create<MarkerSeriesLabel, SeriesLabelStyle>(nameof(Style));

        public SeriesLabelStyle Style { get => (SeriesLabelStyle)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    // Ranges and constant lines
    public class NumericRange : ChartNode
    {
        public static readonly BindableProperty MinProperty = Create<NumericRange, double>(nameof(Min));
        public static readonly BindableProperty MaxProperty = Create<NumericRange, double>(nameof(Max));

        public double Min { get => (double)GetValue(MinProperty); set => SetValue(MinProperty, value); }
        public double Max { get => (double)GetValue(MaxProperty); set => SetValue(MaxProperty, value); }
    }

    public class DateTimeRange : ChartNode
    {
        public static readonly BindableProperty VisualMinProperty = Create<DateTimeRange, DateTime>(nameof(VisualMin));
        public static readonly BindableProperty VisualMaxProperty = Create<DateTimeRange, DateTime>(nameof(VisualMax));

        public DateTime VisualMin { get => (DateTime)GetValue(VisualMinProperty); set => SetValue(VisualMinProperty, value); }
        public DateTime VisualMax { get => (DateTime)GetValue(VisualMaxProperty); set => SetValue(VisualMaxProperty, value); }
    }

    public abstract class ConstantLineBase : ChartNode
    {
        public static readonly BindableProperty VisibleInLegendProperty = Create<ConstantLineBase, bool>(nameof(VisibleInLegend), true);
        public static readonly BindableProperty ShowBehindProperty = Create<ConstantLineBase, bool>(nameof(ShowBehind));
        public static readonly BindableProperty TitleProperty = Create<ConstantLineBase, ConstantLineTitle>(nameof(Title));
        public static readonly BindableProperty StyleProperty = Create<ConstantLineBase, ConstantLineStyle>(nameof(Style));

        public bool VisibleInLegend { get => (bool)GetValue(VisibleInLegendProperty); set => SetValue(VisibleInLegendProperty, value); }
        public bool ShowBehind { get => (bool)GetValue(ShowBehindProperty); set => SetValue(ShowBehindProperty, value); }
        public ConstantLineTitle Title { get => (ConstantLineTitle)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ConstantLineStyle Style { get => (ConstantLineStyle)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    public class NumericConstantLine : ConstantLineBase
    {
        public static readonly BindableProperty AxisValueProperty = Create<NumericConstantLine, double>(nameof(AxisValue));

        public double AxisValue { get => (double)GetValue(AxisValueProperty); set => SetValue(AxisValueProperty, value); }
    }

    // Axes
    public abstract class AxisBase : ChartNode
    {
        public static readonly BindableProperty TitleProperty = Create<AxisBase, AxisTitle>(nameof(Title));
        public static readonly BindableProperty LabelProperty = Create<AxisBase, AxisLabel>(nameof(Label));
        public static readonly BindableProperty StyleProperty = Create<AxisBase, AxisStyle>(nameof(Style));

        public AxisTitle Title { get => (AxisTitle)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public AxisLabel Label { get => (AxisLabel)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public AxisStyle Style { get => (AxisStyle)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    public class NumericAxisY : AxisBase
    {
        public static readonly BindableProperty AlwaysShowZeroLevelProperty = Create<NumericAxisY, bool>(nameof(AlwaysShowZeroLevel), true);
        public static readonly BindableProperty RangeProperty = Create<NumericAxisY, NumericRange>(nameof(Range));

        public NumericAxisY() => ConstantLines.CollectionChanged += (s, e) => { foreach (var line in ConstantLines) Adopt(line); };

        public bool AlwaysShowZeroLevel { get => (bool)GetValue(AlwaysShowZeroLevelProperty); set => SetValue(AlwaysShowZeroLevelProperty, value); }
        public NumericRange Range { get => (NumericRange)GetValue(RangeProperty); set => SetValue(RangeProperty, value); }
        public ObservableCollection<NumericConstantLine> ConstantLines { get; } = new ObservableCollection<NumericConstantLine>();

        internal override IEnumerable<IEnumerable> Collections() => new IEnumerable[] { ConstantLines };
    }

    public class DateTimeAxisX : AxisBase
    {
        public static readonly BindableProperty RangeProperty = Create<DateTimeAxisX, DateTimeRange>(nameof(Range));

        public DateTimeRange Range { get => (DateTimeRange)GetValue(RangeProperty); set => SetValue(RangeProperty, value); }
    }

    // Data
    public class ValueDataMember
    {
        public ValueType Type { get; set; }

        public string Member { get; set; }
    }

    public abstract class DataSourceAdapterBase : ChartNode
    {
        public static readonly BindableProperty DataSourceProperty = Create<DataSourceAdapterBase, object>(nameof(DataSource));

        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
    }

    public class SeriesDataAdapter : DataSourceAdapterBase
    {
        public static readonly BindableProperty ArgumentDataMemberProperty = Create<SeriesDataAdapter, string>(nameof(ArgumentDataMember));

        public string ArgumentDataMember { get => (string)GetValue(ArgumentDataMemberProperty); set => SetValue(ArgumentDataMemberProperty, value); }

        public ObservableCollection<ValueDataMember> ValueDataMembers { get; } = new ObservableCollection<ValueDataMember>();

        // The series' points: each item's argument member and its Value member.
        public IReadOnlyList<(object Argument, double Value)> Points
        {
            get
            {
                var valueMember = ValueDataMembers.FirstOrDefault(m => m.Type == ValueType.Value)?.Member;
                if (!(DataSource is IEnumerable items) || valueMember == null)
                    return Array.Empty<(object, double)>();
                return items.Cast<object>()
                    .Select(item => (Read(item, ArgumentDataMember), Convert.ToDouble(Read(item, valueMember) ?? 0d)))
                    .ToList();
            }
        }

        static object Read(object item, string member) =>
            member == null ? null : item.GetType().GetProperty(member)?.GetValue(item);
    }

    // Series and chart
    public abstract class Series : ChartNode
    {
    }

    public class XYSeries : Series
    {
        public static readonly BindableProperty DataProperty = Create<XYSeries, SeriesDataAdapter>(nameof(Data));

        public SeriesDataAdapter Data { get => (SeriesDataAdapter)GetValue(DataProperty); set => SetValue(DataProperty, value); }
    }

    public class LineSeries : XYSeries
    {
        public static readonly BindableProperty MarkersVisibleProperty = Create<LineSeries, bool>(nameof(MarkersVisible));
        public static readonly BindableProperty LabelProperty = Create<LineSeries, MarkerSeriesLabel>(nameof(Label));
        public static readonly BindableProperty StyleProperty = Create<LineSeries, LineSeriesStyle>(nameof(Style));

        public bool MarkersVisible { get => (bool)GetValue(MarkersVisibleProperty); set => SetValue(MarkersVisibleProperty, value); }
        public MarkerSeriesLabel Label { get => (MarkerSeriesLabel)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public LineSeriesStyle Style { get => (LineSeriesStyle)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    /// <summary>
    /// Draws nothing in this stub, unlike the library's ChartView, which renders its series and
    /// axes; only the element tree and its binding contexts are kept.
    /// </summary>
    public class ChartView : View
    {
        public static readonly BindableProperty AxisXProperty =
            BindableProperty.Create(nameof(AxisX), typeof(AxisBase), typeof(ChartView), propertyChanged: (b, o, n) => ((ChartView)b).Adopt(n));

        public static readonly BindableProperty AxisYProperty =
            BindableProperty.Create(nameof(AxisY), typeof(AxisBase), typeof(ChartView), propertyChanged: (b, o, n) => ((ChartView)b).Adopt(n));

        public ChartView() => Series.CollectionChanged += (s, e) => { foreach (var series in Series) Adopt(series); };

        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        public AxisBase AxisX { get => (AxisBase)GetValue(AxisXProperty); set => SetValue(AxisXProperty, value); }

        public AxisBase AxisY { get => (AxisBase)GetValue(AxisYProperty); set => SetValue(AxisYProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var series in Series)
                Adopt(series);
            Adopt(AxisX);
            Adopt(AxisY);
        }

        void Adopt(object child)
        {
            if (child is BindableObject element)
                SetInheritedBindingContext(element, BindingContext);
        }
    }
}
