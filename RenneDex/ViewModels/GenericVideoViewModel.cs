/*
 * Holds the video shown on a generic video screen, whether it plays on its own, and the command to
 * run when playback ends.
 */
using System;
using Xamarin.Essentials;
using System.Windows.Input;
using Xamarin.Forms;


namespace RenneDex.ViewModels
{
    public class GenericVideoViewModel : ViewModel
    {
        #region Members

        private string _videoFile;
        private bool _autoPlayEnabled;
        private ICommand _videoEndCommand;

        #endregion

        #region Properties

        public string VideoFile { get => _videoFile; set => Set(ref _videoFile, value); }

        public bool AutoPlayEnabled { get => _autoPlayEnabled; set => Set(ref _autoPlayEnabled, value); }
        public ICommand VideoEndCommand { get => _videoEndCommand; set => Set(ref _videoEndCommand, value); }

        #endregion

        /// <summary>
        /// Sets the file and end command together before the screen is shown; AutoPlayEnabled is
        /// left unchanged and must be set separately.
        /// </summary>
        public void Init(String videoToUse, ICommand videoEndCommand)
        {
            VideoFile = videoToUse;
            VideoEndCommand = videoEndCommand;
        }
    }
}
