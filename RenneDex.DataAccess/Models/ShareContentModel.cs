/*
 * Text for a share action: title and body, separate share and copy strings, and a popup with a
 * title and styled components.
 */
using System.Collections.Generic;

namespace RenneDex.DataAccess.Models
{
    public class ShareContentModel
    {
        public string Title { get; set; }

        public string Body { get; set; }

        public string ShareContent { get; set; }

        public string ShareTitle { get; set; }

        public string CopyContent { get; set; }

        public string BodyPopupTitle { get; set; }

        public IReadOnlyList<LocalizedTextComponent> BodyPopupComponents { get; set; }
    }
}
