namespace BELDERIX.IN.SoftwareManager.UI.Enums
{
    /// <summary>
    /// How a package list is shown.
    /// </summary>
    public enum ViewStyleEnum
    {
        List,
        Boxes,

        /// <summary>
        /// The boxes view under its older name.
        /// </summary>
        Grid = Boxes
    }
}
