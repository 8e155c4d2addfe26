/*
 * The loaders DataTemplates.xaml.cs registers, by the names it registers them under. Each hands
 * on to the builder a numbered piece holds for that kind of text component; a nested builder gets
 * this dictionary as its root and first place to look up resources.
 */
using RenneDex.Controls;
using Xamarin.Forms;

namespace RenneDex
{
    public partial class DataTemplatesResourceDictionary
    {
        /// <summary>
        /// Returns a new one-element array on every read, holding only this dictionary. Builders
        /// put their own elements in front of it, so their lookups end at this dictionary:
        /// WithParents(Parents, layout, view) gives [layout, view, this].
        /// </summary>
        private object[] Parents => new object[] { this };

        // The fields the builders below read, which their pieces leave out.
        private sealed partial class ProgressDetailItemTemplate { internal object[] parentValues; internal DataTemplatesResourceDictionary root; }
        private sealed partial class MegaphoneCardTemplate { internal object[] parentValues; internal DataTemplatesResourceDictionary root; }
        private sealed partial class NumberedListComponentTemplate { internal object[] parentValues; internal DataTemplatesResourceDictionary root; }
        private sealed partial class BulletIndentedComponentTemplate { internal object[] parentValues; internal DataTemplatesResourceDictionary root; }

        /// <summary>
        /// Each loader runs when the template registered under its name creates content. The body
        /// loaders hand on to builders that take no parent chain.
        /// </summary>
        private object LoadBodyTextTemplate() => LoadStartAlignedBodyText();
        private object LoadBodyCenteredTextTemplate() => LoadCenteredBodyText();
        /// <summary>
        /// The builder objects get the parent chain and this dictionary as root, both set in the
        /// initializer before LoadDataTemplate is called on the same line.
        /// </summary>
        private object LoadHeadlineTextTemplate() => new HeadlineTextTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        private object LoadFootnoteTextTemplate() => new FootnoteTextTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        /// <summary>
        /// The indexer throws KeyNotFoundException when the key is absent, and the cast throws when
        /// the entry is not a DataTemplate. The lookup happens on every load, not at registration.
        /// </summary>
        private object LoadHeading1TextTemplate() => ((DataTemplate)this["HeaderHeight"]).CreateContent();
        private object LoadHeading2TextTemplate() => ((DataTemplate)this["Level2Header"]).CreateContent();
        private object LoadHeading3TextTemplate() => new Heading3Template { parentValues = Parents, root = this }.LoadDataTemplate();
        private object LoadHeading4TextTemplate() => new Heading4Template { parentValues = Parents, root = this }.LoadDataTemplate();
        /// <summary>
        /// The bold bullet loader below calls this too, so BulletListTextTemplate and
        /// BulletListBoldTextTemplate render through the same builder.
        /// </summary>
        private object LoadBulletListTextTemplate() => CreateBulletComponentView();
        private object LoadBulletListIndent1TextTemplate() => new BulletListIndent1Template { parentValues = Parents, root = this }.LoadDataTemplate();
        /// <summary>
        /// This is called directly on this dictionary, with no builder object and no parent chain.
        /// </summary>
        private object LoadNumberedListTextTemplate() => CreateNumberedListContent();
        private object LoadNumberedListIndent1TextTemplate() => new NumberedListComponentTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        private object LoadBodyBoldTextTemplate() => new BodyHeaderTemplateLoader { parentValues = Parents, root = this }.LoadDataTemplate();
        private object LoadBodyBoldCenteredTextTemplate() => new BodyHeaderBoldTemplateLoader { parentValues = Parents, root = this }.LoadDataTemplate();
        /// <summary>
        /// Builds a throwaway DataTemplate and asks it for content straight away, which runs its
        /// factory once. The result is the view CreateTextComponentView builds with
        /// "HeadlineBoldStyle".
        /// </summary>
        private object LoadHeadlineBoldTextTemplate() => CreateHeadlineTextComponentTemplate().CreateContent();
        private object LoadFootnoteBoldTextTemplate() => CreateFootnoteTextComponentTemplate().CreateContent();
        private object LoadHeading1BoldTextTemplate() => new H1HeaderTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        private object LoadHeading2BoldTextTemplate() => new H2HeaderTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        /// <summary>
        /// Uses the same throwaway-template pattern to give the header view with "H3BoldStyle". The
        /// H4 loader below gives "H4BoldStyle".
        /// </summary>
        private object LoadHeading3BoldTextTemplate() => CreateBodyHeaderH3Template().CreateContent();
        private object LoadHeading4BoldTextTemplate() => CreateBodyHeaderH4Template().CreateContent();
        private object LoadHeading1BoldCenteredTextTemplate() => new Heading1BoldCenteredTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        private object LoadHeading2BoldCenteredTextTemplate() => new Heading2BoldCenteredTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        private object LoadHeading3BoldCenteredTextTemplate() => LoadH3BoldHeight16DataTemplate();
        private object LoadHeading4BoldCenteredTextTemplate() => LoadH4BoldHeight18DataTemplate();
        private object LoadBulletListBoldTextTemplate() => CreateBulletComponentView();
        /// <summary>
        /// Its item loader gets root copied from here, since all of that builder's lookups go
        /// through root.
        /// </summary>
        private object LoadBulletListIndent1BoldTextTemplate() => new BulletIndentedComponentTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        /// <summary>
        /// Its LoadDataTemplate starts every resource chain from this array, so its style and
        /// converter lookups climb from the new elements up to this dictionary.
        /// </summary>
        private object LoadNumberedListBoldTextTemplate() => new NumberedListBoldTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        private object LoadNumberedListIndent1BoldTextTemplate() => new NumberedListTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        /// <summary>
        /// Like the headline and footnote bold loaders, this builds a template and creates its
        /// content at once.
        /// </summary>
        private object LoadInfoBlockTemplate() => CreateLocalizedTextInfoCardTemplate().CreateContent();
        private object LoadWarningBlockTemplate() => CreateWarningTextCard();
        private object LoadAnnouncementBlockTemplate() => new MegaphoneCardTemplate { parentValues = Parents, root = this }.LoadDataTemplate();
        /// <summary>
        /// ProgressDetailItemTemplate's GetStaticResource walks parentValues, here just this
        /// dictionary, before the application resources. parentValues must therefore be set before
        /// the call.
        /// </summary>
        private object LoadProgressContentTemplate() => new ProgressDetailItemTemplate { parentValues = Parents, root = this }.LoadDataTemplate();

        /// <summary>
        /// The selector the pages lay text components out with: the template of each paragraph style.
        /// </summary>
        private void AddTextControlTemplateSelector()
        {
            // Reads a registered template back. A missing key throws KeyNotFoundException and an
            // entry that is not a template throws InvalidCastException, so LoadTemplates must
            // already have run.
            DataTemplate T(string key) => (DataTemplate)this[key];
            // The selector holds the same DataTemplate instances the dictionary stores. Add throws
            // if "TextControlTemplateSelector" is already present, so this can run only once per
            // dictionary. ProgressContentTemplate is the one key LoadTemplates registers that is
            // not handed over here.
            Add("TextControlTemplateSelector", new TextControlTemplateSelector
            {
                BodyTextTemplate = T("BodyTextTemplate"),
                BodyCenteredTextTemplate = T("BodyCenteredTextTemplate"),
                HeadlineTextTemplate = T("HeadlineTextTemplate"),
                FootnoteTextTemplate = T("FootnoteTextTemplate"),
                Heading1TextTemplate = T("Heading1TextTemplate"),
                Heading2TextTemplate = T("Heading2TextTemplate"),
                Heading3TextTemplate = T("Heading3TextTemplate"),
                Heading4TextTemplate = T("Heading4TextTemplate"),
                BulletListTextTemplate = T("BulletListTextTemplate"),
                BulletListIndent1TextTemplate = T("BulletListIndent1TextTemplate"),
                NumberedListTextTemplate = T("NumberedListTextTemplate"),
                NumberedListIndent1TextTemplate = T("NumberedListIndent1TextTemplate"),
                BodyBoldTextTemplate = T("BodyBoldTextTemplate"),
                BodyBoldCenteredTextTemplate = T("BodyBoldCenteredTextTemplate"),
                HeadlineBoldTextTemplate = T("HeadlineBoldTextTemplate"),
                FootnoteBoldTextTemplate = T("FootnoteBoldTextTemplate"),
                Heading1BoldTextTemplate = T("Heading1BoldTextTemplate"),
                Heading2BoldTextTemplate = T("Heading2BoldTextTemplate"),
                Heading3BoldTextTemplate = T("Heading3BoldTextTemplate"),
                Heading4BoldTextTemplate = T("Heading4BoldTextTemplate"),
                Heading1BoldCenteredTextTemplate = T("Heading1BoldCenteredTextTemplate"),
                Heading2BoldCenteredTextTemplate = T("Heading2BoldCenteredTextTemplate"),
                Heading3BoldCenteredTextTemplate = T("Heading3BoldCenteredTextTemplate"),
                Heading4BoldCenteredTextTemplate = T("Heading4BoldCenteredTextTemplate"),
                BulletListBoldTextTemplate = T("BulletListBoldTextTemplate"),
                BulletListIndent1BoldTextTemplate = T("BulletListIndent1BoldTextTemplate"),
                NumberedListBoldTextTemplate = T("NumberedListBoldTextTemplate"),
                NumberedListIndent1BoldTextTemplate = T("NumberedListIndent1BoldTextTemplate"),
                BigBoldUnderlinedTemplate = T("BigBoldUnderlinedTemplate"),
                InfoBlockTemplate = T("InfoBlockTemplate"),
                WarningBlockTemplate = T("WarningBlockTemplate"),
                AnnouncementBlockTemplate = T("AnnouncementBlockTemplate"),
            });
        }
    }
}
