/*
 * Chooses which Xamarin.Forms DataTemplate renders each text item in a templated list by reading
 * the item's ParagraphStyle. The templates are plain settable properties, so they must all be
 * assigned before items are rendered. OnSelectTemplate maps every listed style to exactly one
 * property, sends items that are not LocalizedTextComponent to null, and sends unlisted styles to
 * the body text template.
 */
using RenneDex.DataAccess.Enums;
using RenneDex.DataAccess.Models;
using Xamarin.Forms;

namespace RenneDex.Controls
{   
    /// <summary>
    /// Each property holds one template that this selector can return; the selector creates no
    /// templates itself. Any property left unassigned stays null, and a style that maps to it then
    /// gets null back.
    /// </summary>
    public class TextControlTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// This template is also the fallback for every ParagraphStyle value that has no case of
        /// its own, so leaving it unset affects more than plain body text.
        /// </summary>
        public DataTemplate BodyTextTemplate { get; set; }
        public DataTemplate BodyCenteredTextTemplate { get; set; }
        public DataTemplate HeadlineTextTemplate { get; set; }
        public DataTemplate FootnoteTextTemplate { get; set; }

        public DataTemplate Heading1TextTemplate { get; set; }
        public DataTemplate Heading2TextTemplate { get; set; }
        public DataTemplate Heading3TextTemplate { get; set; }
        public DataTemplate Heading4TextTemplate { get; set; }

        public DataTemplate BulletListTextTemplate { get; set; }
        public DataTemplate BulletListIndent1TextTemplate { get; set; }

        public DataTemplate NumberedListTextTemplate { get; set; }
        public DataTemplate NumberedListIndent1TextTemplate { get; set; }

        /// <summary>
        /// The bold properties mirror the regular ones above. Their names put "Bold" before "Text",
        /// while the enum values put "Bold" at the end, so BodyTextBold maps to
        /// BodyBoldTextTemplate.
        /// </summary>
        public DataTemplate BodyBoldTextTemplate { get; set; }
        public DataTemplate BodyBoldCenteredTextTemplate { get; set; }
        public DataTemplate HeadlineBoldTextTemplate { get; set; }
        public DataTemplate FootnoteBoldTextTemplate { get; set; }

        public DataTemplate Heading1BoldTextTemplate { get; set; }
        public DataTemplate Heading2BoldTextTemplate { get; set; }
        public DataTemplate Heading3BoldTextTemplate { get; set; }
        public DataTemplate Heading4BoldTextTemplate { get; set; }

        /// <summary>
        /// The centered variants exist only for bold headings. A regular heading has no centered
        /// property, and only the body text has both a regular and a bold centered form.
        /// </summary>
        public DataTemplate Heading1BoldCenteredTextTemplate { get; set; }
        public DataTemplate Heading2BoldCenteredTextTemplate { get; set; }
        public DataTemplate Heading3BoldCenteredTextTemplate { get; set; }
        public DataTemplate Heading4BoldCenteredTextTemplate { get; set; }

        public DataTemplate BulletListBoldTextTemplate { get; set; }
        public DataTemplate BulletListIndent1BoldTextTemplate { get; set; }

        public DataTemplate NumberedListBoldTextTemplate { get; set; }
        public DataTemplate NumberedListIndent1BoldTextTemplate { get; set; }

        public DataTemplate BigBoldUnderlinedTemplate { get; set; }

        /// <summary>
        /// These three templates are for block-style styles, not text-run styles, and they are
        /// grouped last in the switch.
        /// </summary>
        public DataTemplate InfoBlockTemplate { get; set; }
        public DataTemplate WarningBlockTemplate { get; set; }
        public DataTemplate AnnouncementBlockTemplate { get; set; }

        /// <summary>
        /// The item is matched by type first and then by its Style value. No other property of the
        /// item affects the choice, and the container is not used.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The "as" cast yields null both for a null item and for an item of any other type,
            // and both cases are handled the same way below.
            var localizedTextComponent = item as LocalizedTextComponent;
            if (localizedTextComponent == null)
            {
                return null;
            }

            // Every case returns straight away, so the order of the cases does not matter. Adding
            // a ParagraphStyle value without a case here sends it to the default branch and not to
            // an error.
            switch (localizedTextComponent.Style)
            {
                case ParagraphStyle.BodyText:
                    return BodyTextTemplate;
                case ParagraphStyle.BodyCenteredText:
                    return BodyCenteredTextTemplate;
                case ParagraphStyle.HeadlineText:
                    return HeadlineTextTemplate;
                case ParagraphStyle.FootnoteText:
                    return FootnoteTextTemplate;
                case ParagraphStyle.Heading1:
                    return Heading1TextTemplate;
                case ParagraphStyle.Heading2:
                    return Heading2TextTemplate;
                case ParagraphStyle.Heading3:
                    return Heading3TextTemplate;
                case ParagraphStyle.Heading4:
                    return Heading4TextTemplate;
                case ParagraphStyle.BulletList:
                    return BulletListTextTemplate;
                case ParagraphStyle.BulletListIndent1:
                    return BulletListIndent1TextTemplate;
                case ParagraphStyle.NumberedList:
                    return NumberedListTextTemplate;
                case ParagraphStyle.NumberedListIndent1:
                    return NumberedListIndent1TextTemplate;

                // Each bold style goes to its own bold property. For example, Heading2Bold returns
                // Heading2BoldTextTemplate, not the regular Heading2TextTemplate.
                case ParagraphStyle.BodyTextBold:
                    return BodyBoldTextTemplate;
                case ParagraphStyle.BodyCenteredTextBold:
                    return BodyBoldCenteredTextTemplate;
                case ParagraphStyle.HeadlineTextBold:
                    return HeadlineBoldTextTemplate;
                case ParagraphStyle.FootnoteTextBold:
                    return FootnoteBoldTextTemplate;
                case ParagraphStyle.Heading1Bold:
                    return Heading1BoldTextTemplate;
                case ParagraphStyle.Heading2Bold:
                    return Heading2BoldTextTemplate;
                case ParagraphStyle.Heading3Bold:
                    return Heading3BoldTextTemplate;
                case ParagraphStyle.Heading4Bold:
                    return Heading4BoldTextTemplate;
                case ParagraphStyle.Heading1BoldCentered:
                    return Heading1BoldCenteredTextTemplate;
                case ParagraphStyle.Heading2BoldCentered:
                    return Heading2BoldCenteredTextTemplate;
                case ParagraphStyle.Heading3BoldCentered:
                    return Heading3BoldCenteredTextTemplate;
                case ParagraphStyle.Heading4BoldCentered:
                    return Heading4BoldCenteredTextTemplate;
                case ParagraphStyle.BulletListBold:
                    return BulletListBoldTextTemplate;
                case ParagraphStyle.BulletListIndent1Bold:
                    return BulletListIndent1BoldTextTemplate;
                case ParagraphStyle.NumberedListBold:
                    return NumberedListBoldTextTemplate;
                case ParagraphStyle.NumberedListIndent1Bold:
                    return NumberedListIndent1BoldTextTemplate;
                // The enum value's name contains an underscore, but the property name does not. It
                // is the only style in this group with no regular counterpart.
                case ParagraphStyle.BigBold_Underlined:
                    return BigBoldUnderlinedTemplate;

                case ParagraphStyle.InfoBlock:
                    return InfoBlockTemplate;
                case ParagraphStyle.WarningBlock:
                    return WarningBlockTemplate;
                case ParagraphStyle.AnnouncementBlock:
                    return AnnouncementBlockTemplate;

                // Any style value not listed above falls back to body text. The item is still
                // shown, styled as plain body text, so a missing case stays silent.
                default:
                    return BodyTextTemplate;
            }
        }
    }
}
