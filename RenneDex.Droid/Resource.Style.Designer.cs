namespace RenneDex.Droid
{
    /// <summary>
    /// Auto-generated resources
    /// </summary>
    public partial class Resource
    {
        /// <summary>
        /// Style resources
        /// </summary>
        public partial class Style
        {
            static Style()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style()
            {
            }
        }
    }
}
