namespace Libs
{
    /// <summary>
    /// Define o estado civil de uma pessoa
    /// </summary>
    public enum MaritalStatus
    {
        /// <summary>
        /// Values follow declaration order starting at 0.
        /// </summary>
        Single,
        Married,
        Divorced,
        Separated,
        Widower
    }
}
