namespace Libs
{
    /// <summary>
    /// Gender
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Male is 0 and is the default.
        /// </summary>
        Male,
        Female,
        Other
    }
}
