using Xamarin.Forms;

namespace RenneDex.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Top element is the bottom most child of the visual tree that you want to
        /// compute the element's absolute X coordinate. The X coordinate of Top element is handled.
        /// If you do not provide value for the Top element, it will sum the absolute position by going
        /// all the way to the top of the visual tree
        /// 
        /// NOTE: For Android, there can be differences.
        /// </summary>
        public static double XCoordinateWithinElement(this VisualElement element, Element topElement = null)
        {
            var absoluteX = element.X;
            for (VisualElement current = element.Parent as VisualElement;
                current != topElement && current != null;
                current = current.Parent as VisualElement)
                absoluteX += current.X;
            return absoluteX;
        }

        /// <summary>
        /// Top element is the bottom most child of the visual tree that you want to
        /// compute the element's absolute Y coordinate. The Y coordinate of Top element is handled.
        /// If you do not provide value for the Top element, it will sum the absolute position by going
        /// all the way to the top of the visual tree
        /// 
        /// NOTE: For Android, there can be differences.
        /// </summary>
        public static double YCoordinateWithinElement(this VisualElement element, Element topElement = null)
        {
            var absoluteY = element.Y;
            for (var current = element.Parent as VisualElement;
                current != topElement && current != null;
                current = current.Parent as VisualElement)
                absoluteY += current.Y;
            return absoluteY;
        }
    }
}
