    /*
     * Processing warnings with implicit numbering, so PossibleItemWithoutOpenedTicket is 0 and
     * PossibleItemNotRegistered is 1.
     */
    namespace Libs
    {
        /// <summary>
        /// Processing Warnings
        /// </summary>
        public enum ProcessWarnings
        {
            PossibleItemWithoutOpenedTicket,
            PossibleItemNotRegistered
        };
    }
