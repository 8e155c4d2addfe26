/*
 * Value converters of the bladder lessons.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RenneDex.Services
{
    /// <summary>
    /// The call to action of a lesson step, from [answer submitted, last step]: SubmitText until the
    /// answer is submitted, then DoneText on the last step and ContinueText on the others.
    /// </summary>
    public class CustomLessonStepButtonTextConverter : IMultiValueConverter
    {
        public string ContinueText { get; set; }
        public string SubmitText { get; set; }
        public string DoneText { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var submitted = values?.Length > 0 && values[0] is bool s && s;
            var last = values?.Length > 1 && values[1] is bool l && l;
            return !submitted ? SubmitText : last ? DoneText : ContinueText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
