/*
 * Holds one set of filter settings for detail records and turns some of them into SQL conditions.
 * Each setter raises PropertyChanged with its property name, and the members marked DataMember are
 * what DataContract serialization persists. AddDetailRestrictionsToFilterSql runs the ticket,
 * payment and product builders in that fixed order. Each builder receives a flag saying whether an
 * outer parenthesised group is already open, and returns it updated. A builder that finds the
 * group open joins it with or, and the group is closed once at the end.
 * ParsePersistedPaymentMethods adds entries to the payment method list from a semicolon-separated
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.ComponentModel;

namespace Libs
{
    /// <summary>
    /// Only the DataMember properties are serialized, so MacroType is not persisted. DataContract
    /// deserialization does not run the constructors, so a member absent from the stored data keeps
    /// its type default, such as a null list, rather than the values set by the parameterless
    /// constructor.
    /// </summary>
    [DataContract]

    public class BaseRestrictions : INotifyPropertyChanged
    {

        /// <summary>
        /// Gets or sets the PDV List
        /// </summary>
        [DataMember]
        public List<int> PosList
        {
            // Plain auto-property, so replacing the list raises no PropertyChanged. The copy
            // constructor shares the same list instance with its source.
            get;
            set;
        }

        /// <summary>
        /// Backing field for MacroType, which has no DataMember and is not copied by the copy
        /// constructor.
        /// </summary>
        private int _macroType;

        public int MacroType
        {
            get
            {
                return _macroType;
            }
            set
            {
                _macroType = value;
                this.OnPropertyChanged("MacroType");
            }
        }

        private String _genericOperationDetailName;

        /// <summary>
        /// Persisted, but not copied by the copy constructor, so a copy starts with null here.
        /// </summary>
        [DataMember]
        public String GenericOperationDetailName
        {
            get
            {
                return _genericOperationDetailName;
            }
            set
            {
                _genericOperationDetailName = value;
                this.OnPropertyChanged("GenericOperationDetailName");
            }
        }

        private int? _minimumTime;
        [DataMember]

        public int? MinimumTime
        {
            get
            {
                return _minimumTime;
            }
            set
            {
                _minimumTime = value;
                this.OnPropertyChanged("MinimumTime");
            }
        }

        private int? _maximumTime;
        [DataMember]

        public int? MaximumTime
        {
            get
            {
                return _maximumTime;
            }
            set
            {
                _maximumTime = value;
                this.OnPropertyChanged("MaximumTime");
            }
        }

        private int? _itemTime;
        [DataMember]

        public int? ItemTime
        {
            get
            {
                return _itemTime;
            }
            set
            {
                _itemTime = value;
                this.OnPropertyChanged("ItemTime");
            }
        }

        /// <summary>
        /// With these defaults every builder writes nothing. The ticket flags are off, the payment
        /// builder exits because both value limits are 0 and no method is listed, and the product
        /// builder exits because the list is empty and its flags are off.
        /// AddDetailRestrictionsToFilterSql then returns baseSql unchanged. MaximumItemRepetition
        /// is not set here and keeps the int default of 0.
        /// </summary>
        public BaseRestrictions()
        {
            Comments = string.Empty;
            ProductLst = new List<ProductInfo>();
            PosList = new List<int>();
            PaymentMethods = new List<string>();

            this.MaximumValue = 0;

            this.MaximumTime = 0;
            MinimumItemRepetition = 0;
            this.MinimumValue = 0;
            this.MinimumTime = 0;
            this.ItemTime = 0;
            this.OnlyCanceledItems = false;
            this.OnlyCanceledTickets = false;
            this.OnlyDiffItems = false;
            this.OnlyDiffTickets = false;
            this.OnlyPriceQueries = false;
            this.OnlyReturnedPayments = false;
            this.OperName = string.Empty;
            this.OperCode = string.Empty;
            this.SupCode = string.Empty;
            this.SupName = string.Empty;
            this.CustCode = string.Empty;
            this.CustName = string.Empty;
            this.DiffReason = string.Empty;
            this.TypedRegistries = null;
            this.FractionatedItems = null;
            this.NonStandardItems = false;
            this.Demagnetize = false;
            this.PossibleItemNotRegistered = false;
        }

        /// <summary>
        /// Copies every setting except MacroType and GenericOperationDetailName. The three lists
        /// are assigned by reference, so adding to PaymentMethods on the copy also changes the
        /// source. A null param throws NullReferenceException on the first line. The
        /// PropertyChanged calls made here reach no handler, because none can be attached yet.
        /// </summary>
        public BaseRestrictions(BaseRestrictions param)
        {
            Comments = param.Comments;
            ProductLst = param.ProductLst;
            PosList = param.PosList;
            PaymentMethods = param.PaymentMethods;
            MaximumValue = param.MaximumValue;
            MaximumTime = param.MaximumTime;
            MinimumItemRepetition = param.MinimumItemRepetition;
            MaximumItemRepetition = param.MaximumItemRepetition;
            MinimumValue = param.MinimumValue;
            MinimumTime = param.MinimumTime;
            ItemTime = param.ItemTime;
            OnlyCanceledItems = param.OnlyCanceledItems;
            OnlyCanceledTickets = param.OnlyCanceledTickets;
            OnlyDiffItems = param.OnlyDiffItems;
            OnlyDiffTickets = param.OnlyDiffTickets;
            OnlyPriceQueries = param.OnlyPriceQueries;
            OnlyReturnedPayments = param.OnlyReturnedPayments;
            OperName = param.OperName;
            OperCode = param.OperCode;
            SupCode = param.SupCode;
            SupName = param.SupName;
            CustCode = param.CustCode;
            CustName = param.CustName;
            DiffReason = param.DiffReason;
            TypedRegistries = param.TypedRegistries;
            FractionatedItems = param.FractionatedItems;
            NonStandardItems = param.NonStandardItems;
            Demagnetize = param.Demagnetize;
            PossibleItemNotRegistered = param.PossibleItemNotRegistered;
        }

        private bool _onlyCanceledTickets;
        [DataMember]
        public bool OnlyCanceledTickets
        {
            get
            {
                return _onlyCanceledTickets;
            }
            set
            {
                _onlyCanceledTickets = value;
                this.OnPropertyChanged("OnlyCanceledTickets");
            }
        }

        private bool _onlyDiffTickets;
        [DataMember]

        public bool OnlyDiffTickets
        {
            get
            {
                return _onlyDiffTickets;
            }
            set
            {
                _onlyDiffTickets = value;
                this.OnPropertyChanged("OnlyDiffTickets");
            }
        }

        private bool _demagnetize;
        /// <summary>
        /// Represents the Demagnetize setup.
        /// </summary>
        [DataMember]

        public bool Demagnetize
        {
            get
            {
                return _demagnetize;
            }
            set
            {
                _demagnetize = value;
                this.OnPropertyChanged("Demagnetize");
            }
        }


        #region Simple Filters
        private bool _onlyReturnedPayments;
        /// <summary>
        /// Represents the OnlyReturnedPayments setup.
        /// </summary>
        [DataMember]
        public bool OnlyReturnedPayments
        {
            get
            {
                return _onlyReturnedPayments;
            }
            set
            {
                _onlyReturnedPayments = value;
                this.OnPropertyChanged("OnlyReturnedPayments");
            }
        }


        /// <summary>
        /// Null and 0 differ here. The payment builder writes a minimum only when the value is
        /// above 0, but its early exit also needs a non-null value at or below 0, so a null limit
        /// never triggers that exit.
        /// </summary>
        private decimal? _minimumValue;
        /// <summary>
        /// Represents the MinimumValue number setup.
        /// </summary>
        [DataMember]
        public decimal? MinimumValue
        {
            get
            {
                return _minimumValue;
            }
            set
            {
                _minimumValue = value;
                this.OnPropertyChanged("MinimumValue");
            }
        }



        /// <summary>
        /// Same rules as MinimumValue. A value above 0 is written as dt.Value &lt;= value.
        /// </summary>
        private decimal? _maximumValue;
        /// <summary>
        /// Represents the MaximumValue number setup.
        /// </summary>
        [DataMember]

        public decimal? MaximumValue
        {
            get
            {
                return _maximumValue;
            }
            set
            {
                _maximumValue = value;
                this.OnPropertyChanged("MaximumValue");
            }
        }

        /// <summary>
        /// Each entry is matched as a substring of dt.Name with LIKE, joined with or.
        /// ParsePersistedPaymentMethods adds to this list in place, which raises no
        /// PropertyChanged.
        /// </summary>
        private List<string> _paymentMethods;
        /// <summary>
        /// Represents the Payment methods setup.
        /// </summary>
        [DataMember]

        public List<string> PaymentMethods
        {
            get
            {
                return _paymentMethods;
            }
            set
            {
                _paymentMethods = value;
                this.OnPropertyChanged("PaymentMethods");
            }
        }

        private bool _onlyCanceledItems;
        /// <summary>
        /// Represents the OnlyCanceledItems setup.
        /// </summary>
        [DataMember]

        public bool OnlyCanceledItems
        {
            get
            {
                return _onlyCanceledItems;
            }
            set
            {
                _onlyCanceledItems = value;
                this.OnPropertyChanged("OnlyCanceledItems");
            }
        }

        private bool _onlyPriceQueries;
        /// <summary>
        /// Represents the OnlyPriceQueries setup.
        /// </summary>
        [DataMember]

        public bool OnlyPriceQueries
        {
            get
            {
                return _onlyPriceQueries;
            }
            set
            {
                _onlyPriceQueries = value;
                this.OnPropertyChanged("OnlyPriceQueries");
            }
        }

        private bool _nonStandardItems;
        /// <summary>
        /// Gets or sets the NonStandardItems setup.
        /// </summary>
        [DataMember]
        public bool NonStandardItems
        {
            get
            {
                return _nonStandardItems;
            }
            set
            {
                _nonStandardItems = value;
                this.OnPropertyChanged("NonStandardItems");
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the Product List
        /// </summary>
        [DataMember]
        public List<ProductInfo> ProductLst
        {
            // Each entry with a non-blank Code matches dt.ProductId exactly. Otherwise its Name is
            // matched as a substring of dt.Name.
            get;
            set;
        }

        private bool _onlyDiffItems;
        /// <summary>
        /// Represents the OnlyDiffItems setup.
        /// </summary>
        [DataMember]

        public bool OnlyDiffItems
        {
            get
            {
                return _onlyDiffItems;
            }
            set
            {
                _onlyDiffItems = value;
                this.OnPropertyChanged("OnlyDiffItems");
            }
        }

        private string _diffReason;
        /// <summary>
        /// Represents the DiffReason setup.
        /// </summary>
        [DataMember]

        public string DiffReason
        {
            get
            {
                return _diffReason;
            }
            set
            {
                _diffReason = value;
                this.OnPropertyChanged("DiffReason");
            }
        }

        /// <summary>
        /// Written as dt.quant &gt;= n only when above 0. It cannot by itself get past the product
        /// builder's early exit, which needs a product or one of the three item flags.
        /// </summary>
        private int _minimumItemRepetition;
        /// <summary>
        /// Gets or sets the MinimumItemRepetition number setup.
        /// </summary>
        [DataMember]
        public int MinimumItemRepetition
        {
            get
            {
                return _minimumItemRepetition;
            }
            set
            {
                _minimumItemRepetition = value;
                this.OnPropertyChanged("MinimumItemRepetition");
            }
        }

        private int _maximumItemRepetition;
        /// <summary>
        /// Gets or sets the MaximumItemRepetition number setup.
        /// </summary>
        [DataMember]
        public int MaximumItemRepetition
        {
            get
            {
                return _maximumItemRepetition;
            }
            set
            {
                _maximumItemRepetition = value;
                this.OnPropertyChanged("MaximumItemRepetition");
            }
        }

        /// <summary>
        /// Nullable, and null after the parameterless constructor. FractionatedItems below works
        /// the same way.
        /// </summary>
        private bool? _typedRegistries;
        /// <summary>
        /// Gets or sets the TypedRegistries setup.
        /// </summary>
        [DataMember]
        public bool? TypedRegistries
        {
            get
            {
                return _typedRegistries;
            }
            set
            {
                _typedRegistries = value;
                this.OnPropertyChanged("TypedRegistries");
            }
        }

        private bool? _fractionatedItems;
        /// <summary>
        /// Gets or sets the FractionatedItems setup.
        /// </summary>
        [DataMember]
        public bool? FractionatedItems
        {
            get
            {
                return _fractionatedItems;
            }
            set
            {
                _fractionatedItems = value;
                this.OnPropertyChanged("FractionatedItems");
            }
        }

        private string _operName;
        /// <summary>
        /// Gets or sets the OperatorName setup.
        /// </summary>
        [DataMember]
        public string OperName
        {
            get
            {
                return _operName;
            }
            set
            {
                _operName = value;
                OnPropertyChanged("OperName");
            }
        }

        private string _operCode;
        /// <summary>
        /// Gets or sets the OperatorCode setup.
        /// </summary>
        [DataMember]
        public string OperCode
        {
            get
            {
                return _operCode;
            }
            set
            {
                _operCode = value;
                OnPropertyChanged("OperCode");
            }
        }

        private string _custName;
        /// <summary>
        /// Gets or sets the CustomerName setup.
        /// </summary>
        [DataMember]
        public string CustName
        {
            get
            {
                return _custName;
            }
            set
            {
                _custName = value;
                OnPropertyChanged("CustName");
            }
        }

        private string _custCode;
        /// <summary>
        /// Gets or sets the CustomerCode setup.
        /// </summary>
        [DataMember]
        public string CustCode
        {
            get
            {
                return _custCode;
            }
            set
            {
                _custCode = value;
                OnPropertyChanged("CustCode");
            }
        }

        private string _supName;
        /// <summary>
        /// Gets or sets the SupervisorName setup.
        /// </summary>
        [DataMember]
        public string SupName
        {
            get
            {
                return _supName;
            }
            set
            {
                _supName = value;
                OnPropertyChanged("SupName");
            }
        }

        private string _supCode;
        /// <summary>
        /// Gets or sets the SupervisorCode setup.
        /// </summary>
        [DataMember]
        public string SupCode
        {
            get
            {
                return _supCode;
            }
            set
            {
                _supCode = value;
                OnPropertyChanged("SupCode");
            }
        }

        private string _comments;
        /// <summary>
        /// Gets or sets the Comments setup.
        /// </summary>
        [DataMember]
        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
                OnPropertyChanged("Comments");
            }
        }

        #region Flags
        private bool _possibleItemNotRegistered;
        /// <summary>
        /// Represents the PossibleItemNotRegistered setup.
        /// </summary>
        [DataMember]
        public bool PossibleItemNotRegistered
        {
            get
            {
                return _possibleItemNotRegistered;
            }
            set
            {
                _possibleItemNotRegistered = value;
                this.OnPropertyChanged("PossibleItemNotRegistered");
            }
        }
        #endregion

        /// <summary>
        /// Raised by OnPropertyChanged from every notifying setter, PosList and ProductLst
        /// excepted.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;





        #region Api Methods

        /// <summary>
        /// The returned string is baseSql with clauses that each start with " and" or " or", so
        /// baseSql must already end in a condition that can be continued, on a table aliased dt.
        /// </summary>
        public String AddDetailRestrictionsToFilterSql(String baseSql, Period per)
        {

            String sql = baseSql;
            bool isNotFirst = false;

            // The ticket builder runs first and always starts with no open group. Its result seeds
            // the payment builder, and that result in turn seeds the product builder.
            isNotFirst = MatchSimpleFilterGeneral(sql, out sql);
            //Forma de pagamento
            isNotFirst = MatchSimpleFilterPayment(sql, out sql, isNotFirst);
            //Produtos
            isNotFirst = MatchSimpleFilterProducts(sql, out sql, isNotFirst);

            if (isNotFirst)
            {
                // Closes the outer group left open by the first builder that wrote one.
                sql += ")";
            }



            // Example with OnlyCanceledTickets set and all else default: the ticket builder writes
            // " and( (dt.DetailType = n)". The other two builders exit early, and the closing ")"
            // completes the group.
            return sql;
        }

        /// <summary>
        /// Writes at most two ticket-type alternatives. The first one written opens the outer group
        /// with " and(" and leaves it open. It returns true when anything was written.
        /// </summary>
        private bool MatchSimpleFilterGeneral(string baseSql, out string resSql)
        {
            bool notFirst = false;
            resSql = baseSql;

            if (this.OnlyCanceledTickets || this.OnlyDiffTickets)
            {

                if (this.OnlyCanceledTickets)
                {
                    // Writes two opening parentheses and closes one. The remaining one is the
                    // outer group that the caller closes.
                    resSql += string.Format(" and( (dt.DetailType = {0})", (int)GenericOperationDetailType.TICKETCANCELLATION);
                    notFirst = true;
                }

                if (this.OnlyDiffTickets)
                {
                    // OnlyDiffTickets opens the group itself when the canceled-ticket clause did
                    // not, and otherwise joins it with or.
                    if (!notFirst)
                    {
                        resSql += " and (";
                    }
                    else
                    {
                        resSql += " or ";
                    }
                    // Matches any of three detail types with a single IN list.
                    resSql += string.Format(
                        "(dt.DetailType in ({0}, {1}, {2}))",
                        (int)GenericOperationDetailType.TICKETZERO,
                        (int)GenericOperationDetailType.TICKETQUANTMAX,
                        (int)GenericOperationDetailType.TICKETDISCOUNT);

                    notFirst = true;
                }
            }

            return notFirst;
        }

        /// <summary>
        /// Adds item filters as or-alternatives inside the shared group. isProduct records whether
        /// an item flag or the repetition clause was written, and decides how the product list
        /// attaches. It returns the updated open-group flag.
        /// </summary>
        private bool MatchSimpleFilterProducts(string baseSql, out string resSql, bool isNotFirst)
        {
            resSql = baseSql;
            bool isProduct = false;

            // Without products and with all three item flags off, nothing is written, not even the
            // ITEMSALE clause.
            if ((ProductLst == null || ProductLst.Count == 0) && !this.OnlyCanceledItems && !this.OnlyPriceQueries && !this.OnlyDiffItems)
            {
                return isNotFirst;
            }

            //Apenas mostrar lançamento de produto com diferenciação do item
            if (this.OnlyDiffItems)
            {
                // Each item clause follows the same pattern. When it is first, " and ((" opens the
                // outer group plus one parenthesis. Otherwise " or (" opens just one. The clause
                // text ends with ")", so only the outer group stays open.
                if (!isNotFirst)
                {
                    resSql += " and ((";
                }
                else
                {
                    resSql += " or (";
                }

                // Three detail types, combined with or inside one parenthesis.
                resSql += string.Format("dt.DetailType = {0} or dt.DetailType = {1} or dt.DetailType={2})", (int)GenericOperationDetailType.ITEMNAO,
                    (int)GenericOperationDetailType.ITEMCORRECAOPRE, (int)GenericOperationDetailType.ITEMCORRECAOPOS);

                isNotFirst = true;
                isProduct = true;
            }

            //Mínimo de repetições de itens
            if (this.MinimumItemRepetition > 0)
            {
                if (!isNotFirst)
                {
                    resSql += " and ((";
                }
                else
                {
                    resSql += " or (";
                }

                // The int is formatted without separators. For example, 3 gives "dt.quant >= 3)".
                resSql += string.Format("dt.quant >= {0})", this.MinimumItemRepetition);

                isNotFirst = true;
                isProduct = true;
            }
            //Apenas mostrar lançamento de produto como consulta de preço
            if (this.OnlyPriceQueries)
            {
                // The same pattern, for the price-query detail type.
                const int queryPrice = (int)GenericOperationDetailType.CONSDECK;

                if(!isNotFirst) 
                {
                    resSql += " and((";
                }
                else
                {
                    resSql += " or(";
                }

                resSql += string.Format(" dt.DetailType = {0})", queryPrice);

                isNotFirst = true;
                isProduct = true;
            }

            //Apenas mostrar lançamento de produto cancelado
            if (this.OnlyCanceledItems)
            {
                // The same pattern, for two cancellation detail types.
                if (!isNotFirst)
                {
                    resSql += " and ((";
                }
                else
                {
                    resSql += " or( ";
                }

                // Closes the parenthesis that was opened just above.
                resSql += string.Format("dt.DetailType = {0} or dt.DetailType = {1})",
                    (int)GenericOperationDetailType.ITEMPRODUCTCOMANDCANCELLATION,
                    (int)GenericOperationDetailType.STRUCTUREEXCLUSIONCANCELLATION);

                isNotFirst = true;
                isProduct = true;
            }

            //Produtos
            if (ProductLst != null && ProductLst.Count > 0)
            {
                // First random filter between producs
                if (!isNotFirst)
                {
                    resSql += " and ((";
                }
                // All other filter between producs with or
                else if (!isProduct)
                {
                    resSql += " or (";
                }
                // Complementory filters with and
                else
                {
                    resSql += " and(";
                }

                // Example: products { Code "A1" } and { Name "Bolt" } give " dt.ProductId = 'A1'
                // or dt.Name LIKE '%Bolt%'". A null Name concatenates as empty and gives LIKE
                // '%%'.
                for (int i = 0; i < ProductLst.Count; i++)
                {
                    resSql +=
                        (!string.IsNullOrWhiteSpace(ProductLst[i].Code))
                        ? " dt.ProductId = '" + EscapeSqlLiteral(ProductLst[i].Code) + "'"
                        : " dt.Name LIKE '%" + EscapeSqlLiteral(ProductLst[i].Name) + "%'";

                    if (i < ProductLst.Count - 1)
                    {
                        resSql += " or";
                    }
                }

                // Closes the product parenthesis. When this list opened the group, the outer
                // parenthesis is still left open.
                resSql += ")";

                isNotFirst = true;
                isProduct = true;
            }

            // Reached only when products were written, because the early exit covers the case with
            // no products and no flags. It then requires the sale detail type with and. For
            // example, with products alone: " and (( dt.ProductId = 'A1') and (dt.DetailType =
            // n)", and the caller adds the final ")".
            if (!this.OnlyCanceledItems && !this.OnlyPriceQueries && !this.OnlyDiffItems)
            {
                resSql += string.Format(" and (dt.DetailType = {0})", (int)GenericOperationDetailType.ITEMSALE);
            }

            return isNotFirst;
        }

        /// <summary>
        /// Public, unlike the other builders. The method list, minimum and maximum each open their
        /// own parentheses, and the trailing OPENPAYMENT or DEVOLPLANE clause closes them.
        /// oldIsNotFirst keeps the incoming flag, because isNotFirst is overwritten as clauses are
        /// written.
        /// </summary>
        public bool MatchSimpleFilterPayment(string baseSql, out string resSql, bool isNotFirst)
        {
            resSql = baseSql;
            bool isPayment = false;

            bool oldIsNotFirst = isNotFirst;

            // A null limit compares false against zero, so this early exit is taken only when both
            // value limits hold a number at or below zero, no method is listed and returned
            // payments are off. A null list, as a deserialized restriction without the member
            // has, counts as empty.
            if ((_paymentMethods == null || _paymentMethods.Count <= 0) && _minimumValue <= 0 && _maximumValue <= 0 && !this.OnlyReturnedPayments)
            {
                // Returns the incoming flag untouched and leaves resSql equal to baseSql.
                return isNotFirst;
            }

            //Apenas mostrar lançamento de pagamento com formas específicas
            if (_paymentMethods != null && _paymentMethods.Count > 0)
            {
                //Forma de pagamento
                if (!isNotFirst)
                {
                    // " and (((" opens the outer group, a payment group and the method list. The
                    // ")" written after the loop closes only the list.
                    resSql += " and (((";
                }
                else
                {
                    resSql += " or ((";
                }

                // Example: { "Cash", "Card" } gives " dt.Name LIKE '%Cash%' or dt.Name LIKE
                // '%Card%'". EscapeSqlLiteral doubles any quote in an entry.
                for (int i = 0; i < _paymentMethods.Count; i++)
                {
                    resSql += " dt.Name LIKE '%" + EscapeSqlLiteral(_paymentMethods[i]) + "%'";

                    if (i < _paymentMethods.Count - 1)
                    {
                        resSql += " or";
                    }
                }

                resSql += ")";

                isNotFirst = true;
                isPayment = true;
            }


            //Valor mínimo
            if (this.MinimumValue > 0) //Apenas mostrar lançamento de pagamento maior ou igual ao informado
            {
                // With a method list, " and( " narrows it inside the payment group. Without one,
                // the minimum opens its own group, or the outer group when nothing came before.
                if (!isNotFirst)
                {
                    resSql += " and (((";
                }
                else
                {
                    if (isPayment)
                    {
                        resSql += " and( ";
                    }
                    else
                    {
                        resSql += " or(( ";
                    }

                }

                // decimal? formats with the current culture, so a comma separator becomes a dot.
                // For example, 12,5 becomes 12.5. No closing parenthesis is written, because the
                // maximum or the check after it closes this one.
                resSql += string.Format("dt.Value >= {0}", this.MinimumValue.ToString().Replace(",", "."));
                isNotFirst = true;
            }

            //Valor máximo
            if (this.MaximumValue > 0) //Apenas mostrar lançamento de pagamento menor ou igual ao informado
            {

                if (!isNotFirst)
                {
                    // Reached only when no method list, minimum or earlier builder opened a group.
                    resSql += " and (((";
                }
                else
                {
                    // When a minimum is present, its parenthesis is still open and the maximum
                    // joins it. The ")" written after the maximum then closes the pair. Without a
                    // minimum it narrows a method list like the minimum does.
                    if (MinimumValue > 0)
                    {
                        resSql += " and ";
                    }
                    else if (isPayment)
                    {
                        resSql += " and( ";
                    }
                    else
                    {
                        resSql += " or (( ";
                    }
                }

                // Example: minimum 10 and maximum 20, with nothing before, give " and (((dt.Value
                // >= 10 and dt.Value <= 20)".
                resSql += string.Format("dt.Value <= {0})", this.MaximumValue.ToString().Replace(",", "."));
                isNotFirst = true;
            }

            if (MinimumValue > 0 && MaximumValue <= 0)
            {
                // Closes the minimum's parenthesis when no maximum did.
                resSql += ")";
            }


            if (this.OnlyReturnedPayments)
            {
                //Apenas mostrar lançamento de pagamento devolvido
                if (MinimumValue <= 0 && MaximumValue <= 0 && !isPayment && oldIsNotFirst)
                {
                    // Used when the returned-payment clause is the only payment filter and the
                    // group is already open, so it becomes one more alternative. In every other
                    // case it narrows what came before with and.
                    resSql += " or ((";
                }
                else
                {
                    resSql += " and (";
                }

                // Added after the method list or value clauses, and joined to them with and.
                resSql += string.Format("dt.DetailType = {0}", (int)GenericOperationDetailType.DEVOLPLANE);

                if (isNotFirst)
                {
                    // The two closing parentheses end this clause and the payment group. When the
                    // clause opened the outer group itself, nothing is closed, and the outer group
                    // is left for the caller.
                    resSql += "))";
                }


                // Returned payments always leave the flag set, so later builders join with or.
                isNotFirst = true;
            }

            if (!this.OnlyReturnedPayments && isNotFirst)
            {
                // Writes one opening parenthesis and closes two. Example: methods { "Cash" } alone
                // give " and ((( dt.Name LIKE '%Cash%') and (dt.DetailType = n))", which leaves
                // only the outer group open.
                resSql += string.Format(" and (dt.DetailType = {0}))", (int)GenericOperationDetailType.OPENPAYMENT);
            }

            return isNotFirst;
        }

        /// <summary>
        /// Adds to the current list without clearing it. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public void ParsePersistedPaymentMethods(string payMethods)
        {
            // Only the whole string is trimmed, not each piece. Empty pieces are kept. For
            // example, "Cash; Card;" adds "Cash", " Card" and "", and the empty entry later
            // matches any name with LIKE '%%'.
            foreach(var pay in payMethods.Trim().Split(';'))
            {
                this.PaymentMethods.Add(pay);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal. For example,
        /// O'Neil becomes O''Neil. Null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion




        /// <summary>
        /// Public, so callers can also raise a notification, for example after changing a list in
        /// place.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate, even if a handler is detached in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


    }
}
