/*
 * Base for step view models that expose SVG data as a bound string, a last-step flag, and a
 * StepCompleted callback taking two strings, which a step can invoke and await.
 */
using System;
using System.Threading.Tasks;

namespace RenneDex.ViewModels.Bladder
{
    public abstract class BaseStepViewModel : ViewModel
    {
        private string _svgDataString;

        public bool IsLastStep { get; set; }

        public string SvgDataString
        {
            get
            {
                return _svgDataString;
            }
            set
            {
                Set(ref _svgDataString, value, nameof(SvgDataString));
            }
        }

        public Func<string, string, Task> StepCompleted;

        protected BaseStepViewModel() { }
    }
}
