/*
 * A modal popup that Init fills with a title, an image, a Markdown message and button captions,
 * and that reports the user's choice through a TaskCompletionSource which GetBoolResult awaits.
 * Init must run before the page is shown or awaited, because it creates that completion source. OK
 * resolves it to true, while Cancel and the close icon resolve it to false. The raw message is
 * parsed and kept for link lookup, and the label shows its HTML rendering. While the page is
 * visible, tapping the message opens the first link it contains through the e-mail launcher.
 */
using System;
using System.Threading.Tasks;
using Markdig;
using Markdig.Syntax.Inlines;
using Markdig.Syntax;
using RenneDex.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace RenneDex.Controls
{
    [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "It will be used when making the build.")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmallDialogControlWithImage : PopupPage
    {
        /// <summary>
        /// Backs the title label's text through the x:Reference binding in the markup, and Init
        /// sets it.
        /// </summary>
        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create("TitleText", typeof(string), typeof(SmallDialogControl), null, BindingMode.TwoWay);

        public string TitleText
        {
            get => GetValue(TitleTextProperty) as string;
            set => SetValue(TitleTextProperty, value);
        }

        public static readonly BindableProperty TitleStyleProperty =
            BindableProperty.Create("TitleStyle", typeof(Style), typeof(SmallDialogControl), null, BindingMode.TwoWay);

        public Style TitleStyle
        {
            get => GetValue(TitleStyleProperty) as Style;
            set => SetValue(TitleStyleProperty, value);
        }

        public static readonly BindableProperty SvgPathProperty =
            BindableProperty.Create("SvgPath", typeof(string), typeof(SmallDialogControl), null, BindingMode.TwoWay);

        public string SvgPath
        {
            get => GetValue(SvgPathProperty) as string;
            set => SetValue(SvgPathProperty, value);
        }

        /// <summary>
        /// Init first stores the raw message here and then overwrites it with its HTML rendering,
        /// so the bound label ends up showing HTML.
        /// </summary>
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create("Message", typeof(string), typeof(SmallDialogControl), null, BindingMode.TwoWay);

        public string Message
        {
            get => GetValue(MessageProperty) as string;
            set => SetValue(MessageProperty, value);
        }

        /// <summary>
        /// Bound to the message label's Style. Init falls back to the SmallDialogMessage
        /// application resource, or to null when that key is absent.
        /// </summary>
        public static readonly BindableProperty MessageStyleProperty =
            BindableProperty.Create("MessageStyle", typeof(Style), typeof(SmallDialogControl), null, BindingMode.TwoWay);

        public Style MessageStyle
        {
            get => GetValue(MessageStyleProperty) as Style;
            set => SetValue(MessageStyleProperty, value);
        }

        public static readonly BindableProperty EntryVisibleProperty =
            BindableProperty.Create("EntryVisible", typeof(bool), typeof(SmallDialogControl), false, BindingMode.TwoWay);

        public bool EntryVisible
        {
            get => (bool)GetValue(EntryVisibleProperty);
            set => SetValue(EntryVisibleProperty, value);
        }

        public static readonly BindableProperty PlaceholderTextProperty =
            BindableProperty.Create("PlaceholderText", typeof(string), typeof(SmallDialogControl), null, BindingMode.TwoWay);

        public string PlaceholderText
        {
            get => GetValue(PlaceholderTextProperty) as string;
            set => SetValue(PlaceholderTextProperty, value);
        }

        /// <summary>
        /// Button caption bound to OkBtn. Init hides the button when this is null or empty, and
        /// CancelButton works the same way for CancelBtn.
        /// </summary>
        public static readonly BindableProperty OkButtonProperty =
            BindableProperty.Create("OkButton", typeof(string), typeof(SmallDialogControl), null, BindingMode.TwoWay);

        public string OkButton
        {
            get => GetValue(OkButtonProperty) as string;
            set => SetValue(OkButtonProperty, value);
        }

        public static readonly BindableProperty CancelButtonProperty =
            BindableProperty.Create("CancelButton", typeof(string), typeof(SmallDialogControl), null, BindingMode.TwoWay);

        public string CancelButton
        {
            get => GetValue(CancelButtonProperty) as string;
            set => SetValue(CancelButtonProperty, value);
        }

        /// <summary>
        /// Null until Init runs, so the handlers and GetBoolResult depend on Init having been
        /// called first.
        /// </summary>
        private TaskCompletionSource<bool> taskCompletionBool;

        public SmallDialogControlWithImage()
        {
            InitializeComponent();
            // The close icon answers the dialog as a cancel.
            XSvgControl.AssignOnTappedHandler(XSvgImage_OnTapped);
        }

        /// <summary>
        /// Parsed form of the last message given to Init, which Text_Tapped reads to find links.
        /// </summary>
        private MarkdownDocument htmlDoc;
        public void Init(string message, string okButton, string cancelButton, string title,
            string svgPath, Style messageStyle = null)
        {
            // An explicit style wins. TryGetValue avoids an exception when the resource key is
            // missing.
            MessageStyle = messageStyle ?? (Application.Current.Resources.TryGetValue("SmallDialogMessage", out var style) ? (Style)style : null);
            Message = message;
            OkButton = okButton;
            // Example: Init("Hi", "OK", null, …) shows only OkBtn and gives a single-button
            // dialog.
            OkBtn.IsVisible = !string.IsNullOrEmpty(okButton);
            CancelButton = cancelButton;
            CancelBtn.IsVisible = !string.IsNullOrEmpty(cancelButton);
            TitleText = title;
            // An empty or null title hides the whole header together: the label, the divider and
            // the close icon. Without a title the dialog can only be answered through the buttons.
            Title.IsVisible = TitleLine.IsVisible = XSvgControl.IsVisible = !string.IsNullOrEmpty(title);
            SvgPath = svgPath;
            SVGServices.LoadImageFromFile(PopupImage, SvgPath, (Color)Application.Current.Resources["branelin_green"]);
            // Both the parse and the HTML conversion read the message argument rather than the
            // Message property, which is overwritten just below.
            htmlDoc = Markdown.Parse(message ?? string.Empty, BranelinUtils.MarkdownPipelineInstance);
            Message = Markdown.ToHtml(message ?? string.Empty, BranelinUtils.MarkdownPipelineInstance);
            // A fresh source per Init means a reused dialog waits for a new answer, while an
            // earlier awaiter keeps the old task.
            taskCompletionBool = new TaskCompletionSource<bool>();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Added on each appearance and cleared on disappearance, so repeated showings don't
            // stack recognizers that would fire Text_Tapped several times.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Text_Tapped;
            MessageLabel.GestureRecognizers.Add(tapGestureRecognizer);
        }
        protected override void OnDisappearing()
        {
            // Clear removes every recognizer on the label, not only the one added in OnAppearing.
            MessageLabel.GestureRecognizers.Clear();
            base.OnDisappearing();
        }

        private async void Text_Tapped(object sender, EventArgs e)
        {
            // The null-conditional makes this false before Init has run, and an empty message has
            // zero blocks.
            if (htmlDoc?.Count > 0)
            {
                // Get the first link in the Markdown.
                var firstLinkValue = htmlDoc.Descendants<ParagraphBlock>().SelectMany(x => x.Inline.Descendants<LinkInline>()).FirstOrDefault();
                // Only paragraph inlines are searched, so a link in a heading is skipped. Example:
                // "Write [here](target)" yields "target", while a link with an empty Url does
                // nothing.
                if (!string.IsNullOrEmpty(firstLinkValue?.Url))
                {
                    // ConfigureAwait(true) keeps the continuation on the UI context.
                    await BranelinUtils.LaunchEmail(firstLinkValue.Url).ConfigureAwait(true);
                }
            }
        }
        private void OnOk(object sender, EventArgs e)
        {
            // TrySetResult means a second tap, or a later cancel, is ignored instead of throwing,
            // so the first choice wins.
            taskCompletionBool.TrySetResult(true);
        }
        private void OnCancel(object sender, EventArgs e)
        {
            taskCompletionBool.TrySetResult(false);
        }

        /// <summary>
        /// Awaits the source made by the latest Init and completes once a button or the close icon
        /// is tapped.
        /// </summary>
        public async Task<bool> GetBoolResult()
        {
            return await taskCompletionBool.Task.ConfigureAwait(true);
        }

        private void XSvgImage_OnTapped(object sender, EventArgs e)
        {
            // Return on cancel.
            taskCompletionBool.TrySetResult(false);
        }
    }
}
