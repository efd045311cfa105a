namespace Libs
{
    /// <summary>
    /// Verification type to be made before front closing. A warning (with optional confirm) after checking
    /// a password, if it is defined.
    /// </summary>
    public enum FrontClosingVerification
    {
        /// <summary>
        /// Value 0 makes this the default verification.
        /// </summary>
        Warning = 0, //With confirmation at the end
        Password = 1 //Just password
    }
}
