// Stand-in for Xamarin.Essentials' hand-offs to other apps (Launcher, Email, Share, Clipboard, PhoneDialer):
// the phone has no other apps here, so each request is recorded in order for the host to print.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    sealed class RequestLog<T>
    {
        readonly List<T> _items = new List<T>();

        public void Add(T item)
        {
            lock (_items)
                _items.Add(item);
        }

        public IReadOnlyList<T> Snapshot()
        {
            lock (_items)
                return _items.ToArray();
        }
    }

    public static class Launcher
    {
        static readonly RequestLog<Uri> Log = new RequestLog<Uri>();

        // The URIs the app opened, oldest first.
        public static IReadOnlyList<Uri> Opened => Log.Snapshot();

        // Any URI with a scheme has a handler: the host.
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri != null && uri.IsAbsoluteUri);

        public static Task OpenAsync(Uri uri)
        {
            Log.Add(uri);
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        static readonly RequestLog<EmailMessage> Log = new RequestLog<EmailMessage>();

        // The messages the app opened in the mail composer, oldest first.
        public static IReadOnlyList<EmailMessage> Composed => Log.Snapshot();

        public static Task ComposeAsync(EmailMessage message)
        {
            Log.Add(message);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }

    public static class Share
    {
        static readonly RequestLog<ShareTextRequest> Log = new RequestLog<ShareTextRequest>();

        // The texts the app shared, oldest first.
        public static IReadOnlyList<ShareTextRequest> Requests => Log.Snapshot();

        public static Task RequestAsync(ShareTextRequest request)
        {
            Log.Add(request);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }

    public static class Clipboard
    {
        static readonly RequestLog<string> Log = new RequestLog<string>();

        // Every text the app copied, oldest first.
        public static IReadOnlyList<string> Copied => Log.Snapshot();

        public static Task SetTextAsync(string text)
        {
            Log.Add(text);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        static readonly RequestLog<string> Log = new RequestLog<string>();

        // The numbers the app opened in the dialer, oldest first.
        public static IReadOnlyList<string> Dialed => Log.Snapshot();

        public static void Open(string number) => Log.Add(number);
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message)
            : base(message)
        {
        }
    }
}
