/*
 * Holds a XAML-declared resource dictionary of styles, with its markup compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneDex
{
	public partial class SmallDeviceStylesDictionary : ResourceDictionary
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SmallDeviceStylesDictionary"/> class.
		/// </summary>
		public SmallDeviceStylesDictionary()
		{
			// Loads the styles declared in the paired XAML into this dictionary; without this call
			// it would hold none.
			InitializeComponent();
		}
	}
}
