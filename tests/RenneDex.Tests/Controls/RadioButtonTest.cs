/*
 * The tests drive an option as a finger would, through its first gesture recognizer, and check its
 * checked state and what it hands to its command.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xunit;
using RadioButton = RenneDex.Controls.RadioButton;

namespace RenneDex.Tests.Controls
{
    // Answer lists (company choice, quiz answers) are groups of these options.
    public class RadioButtonTest
    {
        /// <summary>
        /// Takes the first gesture recognizer to be the option's tap recognizer; executing its
        /// command counts as one tap.
        /// </summary>
        private static void Tap(View view) =>
            ((TapGestureRecognizer)view.GestureRecognizers[0]).Command.Execute(null);

        [Fact]
        public void TapChecksThenUnchecksAndReportsToTheCommand()
        {
            var reported = new List<RadioButton>();
            var option = new RadioButton { Title = "A", CheckedChangedCommand = new Command<RadioButton>(reported.Add) };

            Tap(option);
            Tap(option);

            Assert.False(option.IsChecked);
            // The command gets the option when it becomes checked and null when the second tap
            // unchecks it.
            Assert.Equal(new RadioButton[] { option, null }, reported);
        }

        [Fact]
        public void DisabledOptionIgnoresTaps()
        {
            var option = new RadioButton { IsEnabled = false };

            Tap(option);

            Assert.False(option.IsChecked);
        }
    }
}
