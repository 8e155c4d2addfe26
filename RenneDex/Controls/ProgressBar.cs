/*
 * The app's progress gauge: a bar whose look Init sets from a ProgressBarData (colours as hex
 * strings, bar thickness, rounded ends) and that DrawGauge fills from one fraction to the next.
 */
using Xamarin.Forms;

namespace RenneDex.Controls
{
    public class ProgressBar : Xamarin.Forms.ProgressBar
    {
        public class ProgressBarData
        {
            public string BackgroundColor { get; set; }
            public string ProgressColor { get; set; }
            public bool RoundProgressBar { get; set; }
            public double Width { get; set; }
            public string LevelColor { get; set; }
            public string TextColor { get; set; }
        }

        public ProgressBarData Data { get; private set; }

        public void Init(ProgressBarData data)
        {
            Data = data;
            if (!string.IsNullOrEmpty(data.BackgroundColor))
                BackgroundColor = Color.FromHex(data.BackgroundColor);
            if (!string.IsNullOrEmpty(data.ProgressColor))
                ProgressColor = Color.FromHex(data.ProgressColor);
            if (data.Width > 0)
                HeightRequest = data.Width;
            Progress = 0;
        }

        /// <summary>
        /// Draws the gauge thickness units thick, filled from start to end (fractions of the whole,
        /// 0 to 1); x and y offset the gauge within the control.
        /// </summary>
        public void DrawGauge(double thickness, double x, double y, double start, double end)
        {
            HeightRequest = thickness;
            Margin = new Thickness(x, y, 0, 0);
            Progress = start;
            this.ProgressTo(end, 250, Easing.Linear);
        }
    }
}
