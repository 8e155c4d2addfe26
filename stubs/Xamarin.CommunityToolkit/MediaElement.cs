// Stand-in for Xamarin.CommunityToolkit.UI.Views.MediaElement and MediaSource: a player that keeps its source,
// state, speed and position. There is no screen or speaker here, so nothing is decoded: the host ends the
// playing media with OnMediaEnded().
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped
    }

    [TypeConverter(typeof(MediaSourceConverter))]
    public class MediaSource
    {
        public MediaSource(string uri) => Uri = uri;

        public string Uri { get; }

        public static implicit operator MediaSource(string source) => source == null ? null : new MediaSource(source);

        public override string ToString() => Uri;
    }

    public class MediaSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (MediaSource)value;
    }

    public class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement),
                propertyChanged: (b, o, n) => ((MediaElement)b).OnSourceChanged());

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(MediaElement), true,
                propertyChanged: (b, o, n) => ((MediaElement)b).OnSourceChanged());

        public static readonly BindableProperty SpeedProperty =
            BindableProperty.Create(nameof(Speed), typeof(double), typeof(MediaElement), 1d);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(TimeSpan), typeof(MediaElement), TimeSpan.Zero);

        public static readonly BindableProperty CurrentStateProperty =
            BindableProperty.Create(nameof(CurrentState), typeof(MediaElementState), typeof(MediaElement), MediaElementState.Closed);

        public event EventHandler MediaEnded;

        public MediaSource Source
        {
            get => (MediaSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public double Speed
        {
            get => (double)GetValue(SpeedProperty);
            set => SetValue(SpeedProperty, value);
        }

        public TimeSpan Position
        {
            get => (TimeSpan)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public MediaElementState CurrentState
        {
            get => (MediaElementState)GetValue(CurrentStateProperty);
            private set => SetValue(CurrentStateProperty, value);
        }

        /// <summary>
        /// Play, Pause and Stop set CurrentState at once in this stub. The toolkit's MediaElement
        /// instead sends the requested state to the platform renderer, and the state changes only
        /// when the renderer reports it back.
        /// </summary>
        public void Play() => CurrentState = MediaElementState.Playing;

        public void Pause() => CurrentState = MediaElementState.Paused;

        public void Stop()
        {
            CurrentState = MediaElementState.Stopped;
            Position = TimeSpan.Zero;
        }

        public void OnMediaEnded()
        {
            CurrentState = MediaElementState.Stopped;
            MediaEnded?.Invoke(this, EventArgs.Empty);
        }

        void OnSourceChanged()
        {
            if (Source == null)
                CurrentState = MediaElementState.Closed;
            else if (AutoPlay)
                Play();
            else if (CurrentState == MediaElementState.Closed)
                CurrentState = MediaElementState.Stopped;
        }
    }
}
