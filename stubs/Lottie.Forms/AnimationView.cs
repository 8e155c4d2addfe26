// Stand-in for Lottie.Forms.AnimationView: plays a Lottie animation. With no screen here nothing is drawn; the
// view reads the animation's length from its JSON (frames and frame rate), and a played animation that does not
// repeat forever finishes after that length (at its speed, forwards or in reverse, times its repeat count) and
// raises OnFinishedAnimation.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum AnimationSource
    {
        AssetOrBundle,
        EmbeddedResource,
        Url,
        Json,
        Stream
    }

    public enum RepeatMode
    {
        Restart,
        Reverse,
        Infinite
    }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(object), typeof(AnimationView),
                propertyChanged: (b, o, n) => ((AnimationView)b).OnAnimationChanged());

        public static readonly BindableProperty AnimationSourceProperty =
            BindableProperty.Create(nameof(AnimationSource), typeof(AnimationSource), typeof(AnimationView), AnimationSource.AssetOrBundle);

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), true);

        public static readonly BindableProperty RepeatModeProperty =
            BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Restart);

        public static readonly BindableProperty RepeatCountProperty =
            BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(AnimationView), 0);

        public static readonly BindableProperty SpeedProperty =
            BindableProperty.Create(nameof(Speed), typeof(float), typeof(AnimationView), 1f);

        int run;

        public event EventHandler OnFinishedAnimation;

        public object Animation
        {
            get => GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public AnimationSource AnimationSource
        {
            get => (AnimationSource)GetValue(AnimationSourceProperty);
            set => SetValue(AnimationSourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public RepeatMode RepeatMode
        {
            get => (RepeatMode)GetValue(RepeatModeProperty);
            set => SetValue(RepeatModeProperty, value);
        }

        public int RepeatCount
        {
            get => (int)GetValue(RepeatCountProperty);
            set => SetValue(RepeatCountProperty, value);
        }

        public float Speed
        {
            get => (float)GetValue(SpeedProperty);
            set => SetValue(SpeedProperty, value);
        }

        public bool IsAnimating { get; private set; }

        // Length of one play of the animation; null when it could not be read.
        public TimeSpan? Duration { get; private set; }

        public TimeSpan Progress { get; private set; }

        public void PlayAnimation()
        {
            Progress = TimeSpan.Zero;
            Start();
        }

        public void PauseAnimation()
        {
            if (!IsAnimating)
                return;
            IsAnimating = false;
            run++;
        }

        public void ResumeAnimation()
        {
            if (!IsAnimating)
                Start();
        }

        void Start()
        {
            IsAnimating = true;
            var current = ++run;
            if (Duration == null || RepeatMode == RepeatMode.Infinite || RepeatCount < 0)
                return;
            var tick = TimeSpan.FromMilliseconds(50);
            var total = TimeSpan.FromTicks(Duration.Value.Ticks * (RepeatCount + 1));
            Device.StartTimer(tick, () =>
            {
                if (current != run)
                    return false;
                Progress += TimeSpan.FromTicks((long)(tick.Ticks * Math.Abs(Speed)));
                if (Progress < total)
                    return true;
                IsAnimating = false;
                OnFinishedAnimation?.Invoke(this, EventArgs.Empty);
                return false;
            });
        }

        void OnAnimationChanged()
        {
            Duration = ReadDuration();
            // Autoplay is decided once the properties set with the animation (XAML's later AutoPlay) are in.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (AutoPlay && Animation != null)
                    PlayAnimation();
            });
        }

        TimeSpan? ReadDuration()
        {
            try
            {
                using (var stream = OpenAnimation())
                {
                    if (stream == null)
                        return null;
                    using (var json = JsonDocument.Parse(stream))
                    {
                        var root = json.RootElement;
                        var frames = root.GetProperty("op").GetDouble() - root.GetProperty("ip").GetDouble();
                        return TimeSpan.FromSeconds(frames / root.GetProperty("fr").GetDouble());
                    }
                }
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is IOException || ex is System.Collections.Generic.KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Only a stream, JSON text or an embedded resource is opened in this stub; an asset,
        /// bundle or URL source yields null. Duration then stays null, so a played animation never
        /// finishes or raises OnFinishedAnimation, unlike Lottie, which loads and plays those
        /// sources.
        /// </summary>
        Stream OpenAnimation()
        {
            switch (Animation)
            {
                case Stream stream:
                    return stream;
                case string text when AnimationSource == AnimationSource.Json:
                    return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));
                case string name when AnimationSource == AnimationSource.EmbeddedResource:
                    var assembly = Application.Current?.GetType().Assembly;
                    return assembly?.GetManifestResourceStream($"{assembly.GetName().Name}.{name}") ?? assembly?.GetManifestResourceStream(name);
                default:
                    return null;
            }
        }
    }
}
