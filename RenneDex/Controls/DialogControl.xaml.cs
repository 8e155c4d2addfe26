/*
 * Shows a modal popup that either answers OK or Cancel as a bool or returns typed text together
 * with an OK flag. Init must run before the page is shown and before the result is awaited. It
 * picks the mode, creates the matching completion source, and renders the Markdown message twice:
 * once as a parsed tree for finding links and once as HTML for the label. The OK and Cancel
 * handlers complete whichever source matches the mode, and GetBoolResult or GetResult hands that
 * value to the caller. While the page is visible, a tap on the message follows its first link, and
 * the entry's text can enable or disable the buttons.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using RenneDex.Services;
using Markdig;
using Markdig.Syntax.Inlines;
using Markdig.Syntax;
using Markdig.Extensions.EmphasisExtras;
using System.Linq;

namespace RenneDex.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DialogControl : PopupPage
	{
        /// <summary>
        /// Milliseconds to wait after the page appears before the entry is given focus.
        /// </summary>
        private const int KeyboardDelay = 250;

        /// <summary>
        /// Set by Init; it tells the button handlers which completion source to complete.
        /// </summary>
        private DialogType dialogType;
        /// <summary>
        /// Init creates only the source that matches dialogType, so only that source is completed.
        /// </summary>
        private TaskCompletionSource<bool> taskCompletionBool;
        private TaskCompletionSource<PromptResult> taskCompletionResult;
        /// <summary>
        /// When true, both buttons start disabled and then follow whether the entry holds text.
        /// </summary>
        private bool _forceEntry;
        /// <summary>
        /// Parsed Markdown of the raw message, kept so a tap can look up its first link; Message
        /// itself ends up holding HTML.
        /// </summary>
        private MarkdownDocument htmlDoc;

        /// <summary>
        /// The XAML binds each of these properties through x:Reference to this page, so setting one
        /// updates the title, message, entry and buttons.
        /// </summary>
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create(nameof(TitleText), typeof(string), typeof(DialogControl), null, propertyChanged: null);

        public string TitleText
        {
            get => GetValue(TitleTextProperty) as string;
            set => SetValue(TitleTextProperty, value);
        }

        public static readonly BindableProperty TitleStyleProperty = BindableProperty.Create(nameof(TitleStyle), typeof(Style), typeof(DialogControl), null, propertyChanged: null);

        public Style TitleStyle
        {
            get => GetValue(TitleStyleProperty) as Style;
            set => SetValue(TitleStyleProperty, value);
        }

        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(DialogControl), null, propertyChanged: null);

        public string Message
        {
            get => GetValue(MessageProperty) as string;
            set => SetValue(MessageProperty, value);
        }

        public static readonly BindableProperty MessageStyleProperty = BindableProperty.Create(nameof(MessageStyle), typeof(Style), typeof(DialogControl), null, propertyChanged: null);

        public Style MessageStyle
        {
            get => GetValue(MessageStyleProperty) as Style;
            set => SetValue(MessageStyleProperty, value);
        }

        public static readonly BindableProperty EntryVisibleProperty = BindableProperty.Create(nameof(EntryVisible), typeof(bool), typeof(DialogControl), false, propertyChanged: null);

        public bool EntryVisible
        {
            get => (bool)GetValue(EntryVisibleProperty);
            set => SetValue(EntryVisibleProperty, value);
        }

        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(DialogControl), null, propertyChanged: null);

        public string PlaceholderText
        {
            get => GetValue(PlaceholderTextProperty) as string;
            set => SetValue(PlaceholderTextProperty, value);
        }

        public static readonly BindableProperty OkButtonProperty = BindableProperty.Create(nameof(OkButton), typeof(string), typeof(DialogControl), null, propertyChanged: null);

        public string OkButton
        {
            get => GetValue(OkButtonProperty) as string;
            set => SetValue(OkButtonProperty, value);
        }

        public static readonly BindableProperty CancelButtonProperty = BindableProperty.Create(nameof(CancelButton), typeof(string), typeof(DialogControl), null, propertyChanged: null);

        public string CancelButton
        {
            get => GetValue(CancelButtonProperty) as string;
            set => SetValue(CancelButtonProperty, value);
        }

        enum DialogType
        {
            Message,
            Prompt
        }

        public DialogControl ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Calling Init again replaces the completion source for the chosen mode, so it must come
        /// before any await on the result.
        /// </summary>
        public void Init(string title, Color titleColor, Color titleBackgroundColor, string message, string okButton, string cancelButton, bool hasEntry, string placeholder, Keyboard keyboard = null, bool fullScreen = false, bool forceEntry = false, Style titleStyle = null, Style messageStyle = null)
        {
            if (titleStyle == null)
            {
                // TryGetValue leaves style null when the key is missing, so the cast gives null
                // instead of throwing.
                Application.Current.Resources.TryGetValue("DialogHeader", out object style);
                titleStyle = (Style)style;
            }
            TitleStyle = titleStyle;

            if (messageStyle == null)
            {
                Application.Current.Resources.TryGetValue("DialogMessage", out object style);
                messageStyle = (Style)style;
            }
            MessageStyle = messageStyle;

            TitleText = title;
            Message = message;
            OkButton = okButton;
            // A null or empty label hides its button; passing only an OK label gives a
            // single-button dialog.
            OkBtn.IsVisible = !string.IsNullOrEmpty(okButton);
            CancelButton = cancelButton;
            CancelBtn.IsVisible = !string.IsNullOrEmpty(cancelButton);
            _forceEntry = forceEntry;
            // Both the stack and the label get the colour so the band is filled around the label's
            // top margin as well.
            TitleStack.BackgroundColor = titleBackgroundColor;
            MyTitle.BackgroundColor = titleBackgroundColor;
            MyTitle.TextColor = titleColor;

            // EmphasisExtras adds Markdig's extra emphasis forms, such as strikethrough, to both
            // the tree and the HTML.
            MarkdownPipeline pipeline = new MarkdownPipelineBuilder()
                .UsePreciseSourceLocation()
                .UseEmphasisExtras(Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Default)
                .Build();

            htmlDoc = Markdown.Parse(message ?? string.Empty, pipeline);

            // This replaces the raw text assigned above, so the label receives HTML.
            Message = Markdown.ToHtml(message ?? string.Empty, pipeline);

            // With forceEntry both buttons stay disabled until the entry's TextChanged handler
            // sees text.
            if (forceEntry)
            {
                OkBtn.IsEnabled = false;
            }

            if (forceEntry)
            {
                CancelBtn.IsEnabled = false;
            }

            if (hasEntry)
            {
                EntryVisible = true;
                PlaceholderText = placeholder;
                // Prompt mode: callers await GetResult.
                taskCompletionResult = new TaskCompletionSource<PromptResult>();
                dialogType = DialogType.Prompt;
            }
            else
            {
                EntryVisible = false;
                // Message mode: callers await GetBoolResult.
                taskCompletionBool = new TaskCompletionSource<bool>();
                dialogType = DialogType.Message;
            }

            // Without a keyboard argument, each entry keeps its default keyboard.
            if (keyboard != null)
            {
                iOSEntry.Keyboard = keyboard;
                AndroidEntry.Keyboard = keyboard;
            }

            // Drops the 25,50,25,50 padding set in the XAML and lets the frame fill the height.
            if (fullScreen == true)
            {
                MyDialogControl.Padding = 0;
                MainFrame.VerticalOptions = LayoutOptions.FillAndExpand;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A new recognizer is added each time the page appears; OnDisappearing clears them so
            // the handlers don't pile up across showings.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Text_Tapped;
            MessageLabel.GestureRecognizers.Add(tapGestureRecognizer);

            if (EntryVisible)
            {
                // Focus is posted to the main thread after KeyboardDelay, and ConfigureAwait(true)
                // keeps the Focus call on the UI context.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(KeyboardDelay).ConfigureAwait(true);
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        iOSEntry.Focus();
                    }
                    else
                    {
                        AndroidEntry.Focus();
                    }
                });
            }
        }

        protected override void OnDisappearing()
        {
            MessageLabel.GestureRecognizers.Clear();

            base.OnDisappearing();
        }

        /// <summary>
        /// Only paragraph blocks are searched, in document order. For "[one](x) and [two](y)" the
        /// first link is found and x is passed to LaunchEmail.
        /// </summary>
        async void Text_Tapped(object sender, EventArgs e)
        {
            // Count is the number of top-level blocks; with a null or empty message there are
            // none, so a tap does nothing.
            if (htmlDoc?.Count > 0)
            {
                LinkInline foundLink = htmlDoc.Descendants<ParagraphBlock>()
                .SelectMany(x => x.Inline.Descendants<LinkInline>())
                .FirstOrDefault();

                // A link with no URL is ignored.
                if (!string.IsNullOrEmpty(foundLink?.Url))
                {
                    await foundLink.Url.LaunchEmail().ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// TrySetResult makes repeated taps harmless, because only the first one completes the
        /// task. In prompt mode the text is read from the running platform's entry.
        /// </summary>
        public void OnOk(object sender, EventArgs e)
        {
            if (dialogType == DialogType.Message)
            {
                taskCompletionBool.TrySetResult(true);
            }

            if (dialogType == DialogType.Prompt)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    taskCompletionResult.TrySetResult(new PromptResult { Ok = true, Text = iOSEntry.Text });
                }
                else
                {
                    taskCompletionResult.TrySetResult(new PromptResult { Ok = true, Text = AndroidEntry.Text });
                }
            }
        }

        /// <summary>
        /// In prompt mode Cancel always returns empty text, whatever the user typed.
        /// </summary>
        public void OnCancel(object sender, EventArgs e)
        {
            if (dialogType == DialogType.Message)
            {
                taskCompletionBool.TrySetResult(false);
            }

            if (dialogType == DialogType.Prompt)
            {
                taskCompletionResult.TrySetResult(new PromptResult { Ok = false, Text = string.Empty });
            }
        }

        /// <summary>
        /// Completes with true on OK or false on Cancel. It only works after an Init call without
        /// an entry, because otherwise taskCompletionBool is never created by that call.
        /// </summary>
        public async Task<bool> GetBoolResult()
        {
            var result = await taskCompletionBool.Task.ConfigureAwait(true);
            return result;
        }

        /// <summary>
        /// Completes with the OK flag and the entered text; this needs an Init call with hasEntry
        /// set.
        /// </summary>
        public async Task<PromptResult> GetResult()
        {
            var result = await taskCompletionResult.Task.ConfigureAwait(true);
            return result;
        }

        /// <summary>
        /// Buttons are changed only while they are visible. The disabling branch runs only with
        /// forceEntry, so without it, clearing the text leaves both buttons enabled.
        /// </summary>
        private void IOSEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (iOSEntry.Text?.Length > 0)
            {
                if (OkBtn.IsVisible)
                {
                    OkBtn.IsEnabled = true;
                }

                if (CancelBtn.IsVisible)
                {
                    CancelBtn.IsEnabled = true;
                }
            }
            else if (_forceEntry)
            {
                if (OkBtn.IsVisible)
                {
                    OkBtn.IsEnabled = false;
                }

                if (CancelBtn.IsVisible)
                {
                    CancelBtn.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Same rule as the iOS handler: text enables the visible buttons, and an empty entry
        /// disables them only under forceEntry.
        /// </summary>
        private void AndroidEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (AndroidEntry.Text?.Length > 0)
            {
                if (OkBtn.IsVisible)
                {
                    OkBtn.IsEnabled = true;
                }

                if (CancelBtn.IsVisible)
                {
                    CancelBtn.IsEnabled = true;
                }
            }
            else if (_forceEntry)
            {
                if (OkBtn.IsVisible)
                {
                    OkBtn.IsEnabled = false;
                }

                if (CancelBtn.IsVisible)
                {
                    CancelBtn.IsEnabled = false;
                }
            }
        }
    }
}
