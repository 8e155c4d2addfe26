// Stand-in for the smaller parts of Mono.Android the head uses (no Android here): media player, graphics, views and
// widgets, date format settings, URIs, manifest permissions, runtime attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Android.Media
{
    public enum AudioUsageKind { Media = 1, Game = 14 }
    public enum AudioContentType { Music = 2, Sonification = 4 }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        private AudioAttributes(AudioUsageKind usage, AudioContentType contentType) { Usage = usage; ContentType = contentType; }
        public AudioUsageKind Usage { get; }
        public AudioContentType ContentType { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private AudioUsageKind usage = AudioUsageKind.Media;
            private AudioContentType contentType = AudioContentType.Music;
            public Builder SetUsage(AudioUsageKind value) { usage = value; return this; }
            public Builder SetContentType(AudioContentType value) { contentType = value; return this; }
            public AudioAttributes Build() => new AudioAttributes(usage, contentType);
        }
    }

    /// <summary>Plays nothing aloud: it opens the sound and keeps what plays; the host ends playback with FinishPlayback.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private string source;
        private bool prepared;

        /// <summary>Every sound started on the phone (file path), in order, and the players playing now.</summary>
        public static List<string> Played { get; } = new List<string>();
        public static List<MediaPlayer> Playing { get; } = new List<MediaPlayer>();

        public event EventHandler Completion;

        public AudioAttributes AudioAttributes { get; private set; }
        public float Volume { get; private set; }
        public bool IsPlaying { get; private set; }
        public string Source => source;

        public void SetAudioAttributes(AudioAttributes attributes) => AudioAttributes = attributes;
        public void SetVolume(float leftVolume, float rightVolume) => Volume = Math.Max(leftVolume, rightVolume);

        /// <summary>
        /// Offset and length are ignored in this stub, which keeps only the path, whereas Android
        /// plays just that range of the file.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            if (source != null)
            {
                throw new InvalidOperationException("setDataSource called in state " + (prepared ? "prepared" : "initialized"));
            }
            source = fd.Path;
        }

        /// <summary>
        /// Prepare only checks that the file opens, unlike Android, which also reads the media and
        /// fails on data it cannot decode.
        /// </summary>
        public void Prepare()
        {
            using (File.OpenRead(source ?? throw new InvalidOperationException("prepare called before setDataSource")))
            {
                prepared = true;
            }
        }

        public void Start()
        {
            // Only a prepared player is needed here, and it stays prepared after Stop, so Start
            // works again without Prepare; Android throws on Start once the player is stopped,
            // until it is prepared anew.
            if (!prepared)
            {
                throw new InvalidOperationException("start called in an invalid state");
            }
            IsPlaying = true;
            Played.Add(source);
            Playing.Add(this);
        }

        public void Stop() { IsPlaying = false; Playing.Remove(this); }
        public void Reset() { Stop(); source = null; prepared = false; }

        /// <summary>The sound has played to its end.</summary>
        public void FinishPlayback()
        {
            Stop();
            Completion?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Drawable(int resourceId) { ResourceId = resourceId; }
        public int ResourceId { get; }
        public (int Left, int Top, int Right, int Bottom) Bounds { get; private set; }
        public void SetBounds(int left, int top, int right, int bottom) => Bounds = (left, top, right, bottom);
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Content.Context context) { Context = context; }
        public Content.Context Context { get; }
        public Content.Res.ColorStateList BackgroundTintList { get; set; }
    }

    public sealed class Window : Java.Lang.Object
    {
        public Graphics.Color? StatusBarColor { get; private set; }
        public void SetStatusBarColor(Graphics.Color color) => StatusBarColor = color;
    }
}

namespace Android.Widget
{
    public class TextView : Views.View
    {
        public TextView(Content.Context context) : base(context) { }
        public string Text { get; set; }
        /// <summary>Start, top, end, bottom.</summary>
        public Graphics.Drawables.Drawable[] CompoundDrawablesRelative { get; private set; } = new Graphics.Drawables.Drawable[4];

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Graphics.Drawables.Drawable start, Graphics.Drawables.Drawable top, Graphics.Drawables.Drawable end, Graphics.Drawables.Drawable bottom)
            => CompoundDrawablesRelative = new[] { start, top, end, bottom };
    }

    public class EditText : TextView
    {
        public EditText(Content.Context context) : base(context) { }
    }
}

namespace Android.Text.Format
{
    /// <summary>The phone's date and time format settings, which follow its locale.</summary>
    public static class DateFormat
    {
        /// <summary>
        /// The context is ignored here, whereas Android reads the user's own 24-hour setting, which
        /// can differ from what the locale suggests.
        /// </summary>
        public static bool Is24HourFormat(Content.Context context) => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains('H');

        public static Java.Text.SimpleDateFormat GetDateFormat(Content.Context context)
            => new Java.Text.SimpleDateFormat(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly System.Uri uri;
        private Uri(System.Uri uri) { this.uri = uri; Value = uri; }

        /// <summary>
        /// A string that is not an absolute URI throws UriFormatException in this stub, unlike
        /// Android's Uri.parse, which does not validate its input and does not throw for malformed
        /// strings.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString, UriKind.Absolute));

        public string Scheme => uri.Scheme;
        public string Host => uri.Host;
        public string Path => uri.AbsolutePath;

        public string GetQueryParameter(string key)
            => uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .Where(p => System.Uri.UnescapeDataString(p[0]) == key)
                .Select(p => p.Length > 1 ? System.Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty)
                .FirstOrDefault();

        public override string ToString() => uri.OriginalString;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    /// <summary>Resource ids are fixed at build time here: there is nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
