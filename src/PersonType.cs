    /*
     * The roles a person can hold; Operator is 0, so it is the default value.
     */
    namespace Libs
    {
        /// <summary>
        /// Persontype
        /// </summary>
        public enum PersonType
        {
            Operator = 0,
            Customer = 1,
            Supervisor = 2
        };
    }
