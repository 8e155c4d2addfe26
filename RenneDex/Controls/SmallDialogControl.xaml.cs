/*
 * Drives a modal pop-up whose XAML binds its title, message, message style and button texts to
 * this page's bindable properties. Init fills those properties, hides each button and the title
 * row when their text is empty, keeps the parsed Markdown tree and replaces Message with its HTML
 * rendering, and starts a fresh completion source. OK and Cancel complete that source with true or
 * false, which GetBoolResult awaits; the close icon completes it with false, as Cancel does. Init
 * must run before either button is tapped or GetBoolResult is called.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Markdig;
using Markdig.Syntax;

using RenneDex.Services;


using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex.Controls
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmallDialogControl : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Backing stores for the properties below; the XAML reaches them through x:Reference to
        /// this page, so setting a property updates the view.
        /// </summary>
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create("TitleText", typeof(string), typeof(SmallDialogControl), default(string));
        public static readonly BindableProperty TitleStyleProperty = BindableProperty.Create("TitleStyle", typeof(Style), typeof(SmallDialogControl), default(Style));
        public static readonly BindableProperty MessageProperty = BindableProperty.Create("Message", typeof(string), typeof(SmallDialogControl), default(string));
        public static readonly BindableProperty MessageStyleProperty = BindableProperty.Create("MessageStyle", typeof(Style), typeof(SmallDialogControl), default(Style));
        public static readonly BindableProperty EntryVisibleProperty = BindableProperty.Create("EntryVisible", typeof(bool), typeof(SmallDialogControl), false);
        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create("PlaceholderText", typeof(string), typeof(SmallDialogControl), default(string));
        public static readonly BindableProperty OkButtonProperty = BindableProperty.Create("OkButton", typeof(string), typeof(SmallDialogControl), default(string));
        public static readonly BindableProperty CancelButtonProperty = BindableProperty.Create("CancelButton", typeof(string), typeof(SmallDialogControl), default(string));

        public string TitleText
        {
            get { return GetValue(TitleTextProperty) as string; }
            set { SetValue(TitleTextProperty, value); }
        }

        public Style TitleStyle
        {
            get { return GetValue(TitleStyleProperty) as Style; }
            set { SetValue(TitleStyleProperty, value); }
        }

        public string Message
        {
            get { return GetValue(MessageProperty) as string; }
            set { SetValue(MessageProperty, value); }
        }

        public Style MessageStyle
        {
            get { return GetValue(MessageStyleProperty) as Style; }
            set { SetValue(MessageStyleProperty, value); }
        }

        public bool EntryVisible
        {
            get { return (bool)GetValue(EntryVisibleProperty); ; }
            set { SetValue(EntryVisibleProperty, value); }
        }

        public string PlaceholderText
        {
            get { return GetValue(PlaceholderTextProperty) as string; }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        public string OkButton
        {
            get { return GetValue(OkButtonProperty) as string; }
            set { SetValue(OkButtonProperty, value); }
        }

        public string CancelButton
        {
            get { return GetValue(CancelButtonProperty) as string; }
            set { SetValue(CancelButtonProperty, value); }
        }

        public SmallDialogControl()
        {
            InitializeComponent();
            // Any exception from loading the icon is swallowed, so the dialog still opens without
            // it.
            try
            {
                SVGServices.LoadImageFromFile(XSvgControl, "RenneDex.Graphics.X.svg", Color.Black);
            }
            catch
            {

            }
            XSvgControl.AssignOnTappedHandler(XSvgImage_OnTapped);
        }

        /// <summary>
        /// Stays null until Init runs; OnOk, OnCancel and GetBoolResult all dereference it.
        /// </summary>
        private TaskCompletionSource<bool> taskCompletionBool;
        /// <summary>
        /// Holds the Markdown syntax tree so a tap can still find the link after Message has been
        /// replaced with HTML.
        /// </summary>
        private Markdig.Syntax.MarkdownDocument htmlDoc = null;

        public void Init(string message, string okButton, string cancelButton, string title, Style messageStyle = null)
        {
            // With no style given, the "SmallDialogMessage" app resource is used; if that key is
            // absent, value is null and MessageStyle ends up null.
            if (messageStyle == null)
            {
                Application.Current.Resources.TryGetValue("SmallDialogMessage", out var value);
                messageStyle = (Style)value;
            }
            MessageStyle = messageStyle;
            Message = message;
            OkButton = okButton;
            // A null or empty label hides the button; for example, passing null for cancelButton
            // leaves only OK.
            OkBtn.IsVisible = !string.IsNullOrEmpty(okButton);
            CancelButton = cancelButton;
            CancelBtn.IsVisible = !string.IsNullOrEmpty(cancelButton);
            TitleText = title;
            // One flag hides the title label, its divider and the close icon together, so a dialog
            // without a title has no close icon.
            Title.IsVisible = TitleLine.IsVisible = XSvgControl.IsVisible = !string.IsNullOrEmpty(title);
            htmlDoc = Markdown.Parse(message ?? string.Empty, BranelinUtils.MarkdownPipelineInstance);

            // Overwrites the raw text set a few lines above, so the label receives HTML while
            // htmlDoc keeps the source structure.
            Message = Markdown.ToHtml(message ?? string.Empty, BranelinUtils.MarkdownPipelineInstance);
            // A new source on every Init lets a reused dialog return a fresh answer.
            taskCompletionBool = new TaskCompletionSource<bool>();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Added on every appearance; OnDisappearing clears the label's recognizers so handlers
            // do not pile up across showings.
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += Text_Tapped;
            MessageLabel.GestureRecognizers.Add(tapGesture);

        }
        protected override void OnDisappearing()
        {
            MessageLabel.GestureRecognizers.Clear();
            base.OnDisappearing();
        }
        private async void Text_Tapped(object sender, EventArgs e)
        {
            // A null htmlDoc yields a null count, which compares as false.
            if (htmlDoc?.Count > 0)
            {
                // Takes the first link inside any paragraph, wherever the label was tapped; links
                // elsewhere in the message are never used.
                var link = htmlDoc
                               .Descendants<ParagraphBlock>()
                               .SelectMany(x => x.Inline.Descendants<Markdig.Syntax.Inlines.LinkInline>())
                               .FirstOrDefault();
                if (!string.IsNullOrEmpty(link?.Url))
               {
                    // Resumes on the captured context, which is the UI thread when tapped.
                    await BranelinUtils.LaunchEmail(link.Url).ConfigureAwait(true);
                }
            }
        }
        void OnOk(object sender, EventArgs e)
        {
            // TrySetResult makes repeated taps harmless: the first choice wins. The page itself
            // stays open.
            taskCompletionBool.TrySetResult(true);
        }
        void OnCancel(object sender, EventArgs e)
        {
            taskCompletionBool.TrySetResult(false);
        }

        /// <summary>
        /// Completes only once OK, Cancel or the close icon is tapped.
        /// </summary>
        public async Task<bool> GetBoolResult()
        {
            return await taskCompletionBool.Task.ConfigureAwait(true);
        }

        private void XSvgImage_OnTapped(object sender, EventArgs e)
        {
            taskCompletionBool?.TrySetResult(false);
        }
    }
}
