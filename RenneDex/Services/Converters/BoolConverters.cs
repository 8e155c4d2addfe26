/*
 * Value converters the pages bind through for yes/no values: colour, text, inversion, and the
 * checks that turn a string, a list or an enum value into a yes/no.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace RenneDex.Services
{
    /// <summary>TrueColor for true, FalseColor otherwise.</summary>
    public class BoolToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; } = Color.Default;
        public Color FalseColor { get; set; } = Color.Transparent;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? TrueColor : FalseColor;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Color c && c == TrueColor;
    }

    /// <summary>TrueText for true, FalseText otherwise.</summary>
    public class BoolToTextConverter : IValueConverter
    {
        public string TrueText { get; set; }
        public string FalseText { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? TrueText : FalseText;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            Equals(value, TrueText);
    }

    /// <summary>The opposite of a bool, both ways.</summary>
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            !(value is bool b && b);
    }

    /// <summary>The border colour of a field: red while its value is invalid (true), grey otherwise.</summary>
    public class BoolToInvalidColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? Color.FromHex("#D32F2F") : Color.FromHex("#BDBDBD");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>The text colour of a picker: black once a value was chosen (true), the placeholder grey before.</summary>
    public class BoolToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? Color.Black : Color.FromHex("#9E9E9E");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>True when the string holds text other than white space.</summary>
    public class StringHasTextToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !string.IsNullOrWhiteSpace(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>True when the value equals the converter parameter (e.g. a view phase).</summary>
    public class ValueEqualsParameterToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Equals(value, parameter) || (value != null && parameter is string s && value.ToString() == s);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>True when the value is a list with at least one item.</summary>
    public class IsListNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IEnumerable list && list.GetEnumerator().MoveNext();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
