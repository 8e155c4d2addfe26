/*
 * Registers the text component templates in this dictionary, each under its own key and each
 * wrapping a loader method that builds the view. AddTextControlTemplateSelector later reads these
 * keys back, so this registration has to happen first.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex {
	public partial class DataTemplatesResourceDictionary : ResourceDictionary {
		/// <summary>
		/// ResourceDictionary.Add throws on a key already present, so running this twice on the
		/// same dictionary fails at the first entry.
		/// </summary>
		private void LoadTemplates() {
			// The DataTemplate keeps the method as a factory. Nothing is built here, and every
			// CreateContent call runs the loader again for a fresh view. A key spelt differently
			// from the one AddTextControlTemplateSelector reads fails there with
			// KeyNotFoundException.
			Add("BodyTextTemplate", new DataTemplate(LoadBodyTextTemplate));
			Add("BodyCenteredTextTemplate", new DataTemplate(LoadBodyCenteredTextTemplate));
			Add("HeadlineTextTemplate", new DataTemplate(LoadHeadlineTextTemplate));
			Add("FootnoteTextTemplate", new DataTemplate(LoadFootnoteTextTemplate));
			// The loaders behind these keys read other entries, "HeaderHeight" and "Level2Header",
			// only when content is created. Those entries need not exist yet at this point.
			Add("Heading1TextTemplate", new DataTemplate(LoadHeading1TextTemplate));
			Add("Heading2TextTemplate", new DataTemplate(LoadHeading2TextTemplate));
			Add("Heading3TextTemplate", new DataTemplate(LoadHeading3TextTemplate));
			Add("Heading4TextTemplate", new DataTemplate(LoadHeading4TextTemplate));
			Add("BulletListTextTemplate", new DataTemplate(LoadBulletListTextTemplate));
			Add("BulletListIndent1TextTemplate", new DataTemplate(LoadBulletListIndent1TextTemplate));
			Add("NumberedListTextTemplate", new DataTemplate(LoadNumberedListTextTemplate));
			Add("NumberedListIndent1TextTemplate", new DataTemplate(LoadNumberedListIndent1TextTemplate));
			Add("BodyBoldTextTemplate", new DataTemplate(LoadBodyBoldTextTemplate));
			Add("BodyBoldCenteredTextTemplate", new DataTemplate(LoadBodyBoldCenteredTextTemplate));
			Add("HeadlineBoldTextTemplate", new DataTemplate(LoadHeadlineBoldTextTemplate));
			Add("FootnoteBoldTextTemplate", new DataTemplate(LoadFootnoteBoldTextTemplate));
			Add("Heading1BoldTextTemplate", new DataTemplate(LoadHeading1BoldTextTemplate));
			Add("Heading2BoldTextTemplate", new DataTemplate(LoadHeading2BoldTextTemplate));
			Add("Heading3BoldTextTemplate", new DataTemplate(LoadHeading3BoldTextTemplate));
			Add("Heading4BoldTextTemplate", new DataTemplate(LoadHeading4BoldTextTemplate));
			Add("Heading1BoldCenteredTextTemplate", new DataTemplate(LoadHeading1BoldCenteredTextTemplate));
			Add("Heading2BoldCenteredTextTemplate", new DataTemplate(LoadHeading2BoldCenteredTextTemplate));
			Add("Heading3BoldCenteredTextTemplate", new DataTemplate(LoadHeading3BoldCenteredTextTemplate));
			Add("Heading4BoldCenteredTextTemplate", new DataTemplate(LoadHeading4BoldCenteredTextTemplate));
			Add("BulletListBoldTextTemplate", new DataTemplate(LoadBulletListBoldTextTemplate));
			Add("BulletListIndent1BoldTextTemplate", new DataTemplate(LoadBulletListIndent1BoldTextTemplate));
			Add("NumberedListBoldTextTemplate", new DataTemplate(LoadNumberedListBoldTextTemplate));
			Add("NumberedListIndent1BoldTextTemplate", new DataTemplate(LoadNumberedListIndent1BoldTextTemplate));
			Add("BigBoldUnderlinedTemplate", new DataTemplate(LoadBigBoldUnderlinedTemplate));
			Add("InfoBlockTemplate", new DataTemplate(LoadInfoBlockTemplate));
			Add("WarningBlockTemplate", new DataTemplate(LoadWarningBlockTemplate));
			Add("AnnouncementBlockTemplate", new DataTemplate(LoadAnnouncementBlockTemplate));
			// This is the only key registered here that the template selector is not given.
			Add("ProgressContentTemplate", new DataTemplate(LoadProgressContentTemplate));
		}
	}
}
