/*
 * View model for a popup that shows a title and a list of localized text components over a
 * backdrop color. Callers fill all three through Init. The close command pops the topmost popup
 * from the popup navigation stack.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using RenneDex.DataAccess.Models;
using RenneDex.ViewModels;

namespace RenneDex.Controls.ViewModels
{
    public class ComponentViewModel : ViewModel
    {
        private string _backdropColor;
        private string _title;
        private IReadOnlyList<LocalizedTextComponent> _components;
        private ICommand _closeCommand;
        
        /// <summary>
        /// The close command is created once here, so bindings get a ready command before Init is
        /// called.
        /// </summary>
        public ComponentViewModel()
        {
            CloseCommand = new AsyncCommand(ExecuteCloseCommand);
        }

        public string BackdropColor 
        { 
            get => _backdropColor; 
            set => Set(ref _backdropColor, value); 
        }
        
        public string Title 
        { 
            get => _title; 
            set => Set(ref _title, value); 
        }
        
        public IReadOnlyList<LocalizedTextComponent> Components 
        { 
            get => _components; 
            set => Set(ref _components, value); 
        }
        
        public ICommand CloseCommand 
        { 
            get => _closeCommand; 
            set => Set(ref _closeCommand, value); 
        }

        /// <summary>
        /// Each assignment goes through Set, so bound views see every value change.
        /// </summary>
        public void Init(string title, IReadOnlyList<LocalizedTextComponent> components, string backdropColor)
        {
            Title = title;
            Components = components;
            BackdropColor = backdropColor;
        }
        
        /// <summary>
        /// Removes whatever popup is currently on top of the popup stack, which is assumed to be
        /// this one.
        /// </summary>
        private async Task ExecuteCloseCommand()
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
