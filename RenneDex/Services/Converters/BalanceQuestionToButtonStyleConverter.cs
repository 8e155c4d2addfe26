using System;
using System.Globalization;
using Xamarin.Forms;
using static RenneDex.ViewModels.BalanceAssessmentViewModel;

namespace RenneDex.Services
{
    /// <summary>
    /// The style of the Yes (parameter true) or No (parameter false) button of an assessment
    /// question: AnswerIndicatedStyle on the button of the answer recorded, NormalStyle otherwise.
    /// </summary>
    public class BalanceQuestionToButtonStyleConverter : IValueConverter
    {
        public Style NormalStyle { get; set; }
        public Style AnswerIndicatedStyle { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var answer = (value as BalanceAssessmentQuestion)?.RecordedAnswer;
            return answer.HasValue && parameter is bool button && answer.Value == button ? AnswerIndicatedStyle : NormalStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
