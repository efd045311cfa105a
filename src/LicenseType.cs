namespace Libs
{
    /// <summary>
    /// The Original license type key
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// Not_Loaded is 0, so an unset value reads as not loaded.
        /// </summary>
        Not_Loaded = 0,
        Rendanex1_5,
        Rendanex2_0
    }

}
