/*
 * Value converters of the list of things that made an exercise hard, after a session.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using static RenneDex.ViewModels.SessionFeedback.ExerciseFeedbackViewModel;

namespace RenneDex.Services
{
    /// <summary>Whether a feedback item is selected.</summary>
    public class TrainingFeedbackSelectedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is TrainingFeedbackListItem item && item.IsSelected;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A feedback item's title.</summary>
    public class TrainingFeedbackTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is TrainingFeedbackListItem item ? item.ItemTitle : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
