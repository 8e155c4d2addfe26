/*
 * Chooses the row template for training feedback lists: a TrainingFeedbackListItem gets
 * SelectedTemplate when IsSelected is true, and any other item or object gets NotSelectedTemplate.
 */
using Xamarin.Forms;

namespace RenneDex.ViewModels.SessionFeedback
{
    public class TrainingFeedbackListDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NotSelectedTemplate { get; set; }

        public DataTemplate SelectedTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ExerciseFeedbackViewModel.TrainingFeedbackListItem myItem)
            {
                return myItem.IsSelected ? SelectedTemplate : NotSelectedTemplate;
            }

            return NotSelectedTemplate;
        }
    }
}
