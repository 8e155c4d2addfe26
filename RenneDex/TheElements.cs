/*
 * Searches a page's internal children, in order, for the first element found under the given name
 * as type T.
 */
namespace RenneDex {
	using Xamarin.Forms;


	public static class TheElements {

		public static T FindTemplateElementByName<T>(this Page page, string name) where T : Element {
			if (page is IPageController pageController) {
				foreach(var child in pageController.InternalChildren) {
					var found = child.FindByName<T>(name);
					if (found != null) {
						return found;
					}
				}
			}
			// Reached when the page isn't an IPageController or no child matches; gives null.
			return default;
		}
	}
}
