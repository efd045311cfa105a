    /*
     * Two product fields, Name (0) and Code (1); Name is the default value.
     */
    namespace Libs
    {
        /// <summary>
        /// ProductInformation
        /// </summary>
        public enum ProductInformation
        {
            Name = 0,
            Code = 1
        };
    }
