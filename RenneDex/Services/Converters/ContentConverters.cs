/*
 * Value converters of the text components the server sends (markdown text, lists) and of the
 * bladder assessment's answers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Markdig;
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using RenneDex.Models.BuiltIn;
using Xamarin.Forms;

namespace RenneDex.Services
{
    /// <summary>Markdown text as HTML, for labels that show HTML.</summary>
    public class StringToMarkdownConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string text ? Markdown.ToHtml(text).Trim() : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// A list component's text as numbered items: one per non-empty line, without the line's own
    /// list marker ("-", "*", "1."), numbered from 1.
    /// </summary>
    public class ToNumberedListConverter : IValueConverter
    {
        private static readonly Regex Marker = new Regex(@"^\s*(?:[-*+\u2022]|\d+[.)])\s+");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value is LocalizedTextComponent component ? component.Text : value as string;
            if (text == null)
                return new List<NumberedListItem>();
            return text.Split('\n')
                .Select(line => Marker.Replace(line, string.Empty).Trim())
                .Where(line => line.Length > 0)
                .Select((line, i) => new NumberedListItem { Index = i + 1, Value = line })
                .ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// Whether an answer applies to the anatomy chosen: [answer's applicability, chosen anatomy].
    /// Answers for all apply always; the others once their anatomy is the one chosen.
    /// </summary>
    public class GenderApplicabilityToBoolMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var applicability = values?.Length > 0 && values[0] is GenderApplicability a ? a : GenderApplicability.All;
            var chosen = values?.Length > 1 ? values[1] as GenderApplicability? : null;
            return applicability == GenderApplicability.All || applicability == chosen;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>The underline under a big bold title: a third of the title's width.</summary>
    public class BigBoldUnderlineLengthRatioConverter : IValueConverter
    {
        public double Ratio { get; set; } = 1d / 3d;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is double width && width > 0 ? width * Ratio : -1d;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
