/*
 * Chooses a Xamarin.Forms DataTemplate for each progress box item by its runtime type. The two
 * model classes carry no data, so only which class an item is decides how it is drawn.
 */
using Xamarin.Forms ;

namespace RenneDex.Controls
{
    public class EmptyProgressBoxModel : IProgressBoxModel
    {
        #region Constructor

        public EmptyProgressBoxModel ( )
        {
        }

        #endregion
    }

    public class FilledProgressBoxModel : IProgressBoxModel
    {
        #region Constructor

        public FilledProgressBoxModel ( )
        {
        }

        #endregion
    }

    public class ProgressBoxTemplateSelector : DataTemplateSelector
    {
        #region Public properties

        public DataTemplate EmptyTemplate
        {
            get ;
            set ;
        }

        public DataTemplate FilledFormsTemplate
        {
            get ;
            set ;
        }

        #endregion

        #region DataTemplateSelector

        protected override DataTemplate OnSelectTemplate ( object item ,
            BindableObject container )
        {
            // The pattern test also matches subclasses of FilledProgressBoxModel, so they get the
            // filled template too.
            if ( item is FilledProgressBoxModel )
            {
                return FilledFormsTemplate ;
            }

            // Any other item falls through to EmptyTemplate, including EmptyProgressBoxModel,
            // other IProgressBoxModel types and null.
            return EmptyTemplate ;
        }

        #endregion

        #region Constructor

        public ProgressBoxTemplateSelector ( )
        {
        }

        #endregion
    }
}
