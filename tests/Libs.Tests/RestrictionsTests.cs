/*
 * Checks the SQL fragments BaseRestrictions appends to a detail query for each kind of
 * restriction. It also covers parsing of stored payment-method lists and how a query restriction
 * becomes a named filter and a serializable viewer facade. The expected SQL is compared verbatim,
 * so spacing and parenthesis placement in the builders are fixed by these tests. Product names are
 * matched with LIKE, and quotes in them are doubled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Libs;
using Xunit;

namespace Libs.Tests
{
    public class RestrictionsTests
    {
        [Fact]
        public void FilterSqlJoinsTicketPaymentAndProductGroups()
        {
            BaseRestrictions r = new BaseRestrictions { OnlyCanceledTickets = true };
            r.PaymentMethods.Add("CASH");
            r.ProductLst.Add(new ProductInfo(true, "Arroz"));

            // A default Period here, and null in the next test, produce no date clause in these
            // cases.
            string sql = r.AddDetailRestrictionsToFilterSql("select 1 from Detail dt where 1=1", new Period());

            // The canceled-ticket clause, the payment clause (name LIKE plus its detail type) and
            // the product clause are joined with "or". All are appended to the given SQL inside
            // one "and(" group.
            Assert.Equal("select 1 from Detail dt where 1=1 and( (dt.DetailType = 9) or (( dt.Name LIKE '%CASH%') and (dt.DetailType = 25)) or ( dt.Name LIKE '%Arroz%') and (dt.DetailType = 19))", sql);
        }

        [Fact]
        public void TicketAndItemFlagsUseTheStoredDetailTypes()
        {
            BaseRestrictions tickets = new BaseRestrictions { OnlyCanceledTickets = true, OnlyDiffTickets = true };
            BaseRestrictions items = new BaseRestrictions { OnlyDiffItems = true, OnlyPriceQueries = true, OnlyCanceledItems = true };
            items.ProductLst.Add(new ProductInfo(true, "x", "789"));
            // A product with an id is matched on ProductId instead of its name. The apostrophe in
            // the second name is doubled so it stays inside the SQL literal.
            items.ProductLst.Add(new ProductInfo(true, "O'Neil"));

            Assert.Equal(" and( (dt.DetailType = 9) or (dt.DetailType in (12, 13, 14)))", tickets.AddDetailRestrictionsToFilterSql("", null));
            Assert.Equal(" and ((dt.DetailType = 15 or dt.DetailType = 17 or dt.DetailType=18) or( dt.DetailType = 21) or( dt.DetailType = 23 or dt.DetailType = 24) and( dt.ProductId = '789' or dt.Name LIKE '%O''Neil%'))",
                items.AddDetailRestrictionsToFilterSql("", null));
            // With no restriction set, the input comes back unchanged.
            Assert.Equal("", new BaseRestrictions().AddDetailRestrictionsToFilterSql("", null));
            BaseRestrictions posOnly = new BaseRestrictions { OperName = "Ana" };
            posOnly.PosList.Add(3);
            // The operator name and POS list add nothing to this detail fragment.
            Assert.Equal("where dt.EventId > 0 ", posOnly.AddDetailRestrictionsToFilterSql("where dt.EventId > 0 ", null));
        }

        [Fact]
        public void PaymentValueLimitsAndReturnedPayments()
        {
            string sql;
            BaseRestrictions min = new BaseRestrictions { MinimumValue = 10.5m };
            min.PaymentMethods.Add("CASH");
            // The method returns true when it appended a clause. The minimum value is written
            // inline as 10.5.
            Assert.True(min.MatchSimpleFilterPayment("", out sql, false));
            Assert.Equal(" and ((( dt.Name LIKE '%CASH%') and( dt.Value >= 10.5) and (dt.DetailType = 25))", sql);

            BaseRestrictions range = new BaseRestrictions { MinimumValue = 5m, MaximumValue = 20m };
            range.MatchSimpleFilterPayment("", out sql, false);
            // With no payment methods, only the value range is combined with the payment detail
            // type.
            Assert.Equal(" and (((dt.Value >= 5 and dt.Value <= 20) and (dt.DetailType = 25))", sql);

            BaseRestrictions max = new BaseRestrictions { MaximumValue = 100m };
            max.PaymentMethods.Add("PIX");
            max.MatchSimpleFilterPayment("", out sql, false);
            Assert.Equal(" and ((( dt.Name LIKE '%PIX%') and( dt.Value <= 100) and (dt.DetailType = 25))", sql);

            BaseRestrictions returned = new BaseRestrictions { OnlyReturnedPayments = true };
            // Passing true joins the clause with "or" instead of "and", after the given prefix.
            returned.MatchSimpleFilterPayment("X", out sql, true);
            Assert.Equal("X or ((dt.DetailType = 26))", sql);

            // With nothing set, the method returns false and sql equals the input. A null method
            // list also gives false rather than an exception.
            Assert.False(new BaseRestrictions().MatchSimpleFilterPayment("X", out sql, false));
            Assert.Equal("X", sql);
            Assert.False(new BaseRestrictions { PaymentMethods = null }.MatchSimpleFilterPayment("X", out sql, false));
        }

        [Fact]
        public void PersistedPaymentMethodsAreSplitOnSemicolons()
        {
            BaseRestrictions r = new BaseRestrictions();
            // The outer spaces are removed, and the empty entry between the two semicolons is
            // kept. A null string throws NullReferenceException.
            r.ParsePersistedPaymentMethods(" CASH;;CARD ");

            Assert.Equal(new List<string> { "CASH", "", "CARD" }, r.PaymentMethods);
            Assert.Throws<NullReferenceException>(() => r.ParsePersistedPaymentMethods(null));
        }

        [Fact]
        public void QueryConvertsToAFilterAndAFacadeThatSerializes()
        {
            QueryRestrictions q = new QueryRestrictions { OnlyDiffItems = true, OperName = "Ana" };
            q.PosList.Add(3);

            // Priority argument 2 becomes FilterPriority.High. The POS list is shared with the
            // query, not copied.
            FilterRestrictions f = q.ConvertToFilter("Diferencas", new DateTime(2024, 2, 1), FilterType.RealTimeFilter, 2);
            f.filterId = 8;
            f.centralId = 9;

            Assert.Equal("Diferencas", f.Name);
            Assert.Equal(new DateTime(2024, 2, 1), f.Since);
            Assert.Equal(FilterType.RealTimeFilter, f.FilterType);
            Assert.Equal(FilterPriority.High, f.priority);
            Assert.True(f.OnlyDiffItems);
            Assert.Equal("Ana", f.OperName);
            Assert.Same(q.PosList, f.PosList);

            ViewerFilterRestrictionsFacade facade = new ViewerFilterRestrictionsFacade(f) { OccurDate = new DateTime(2024, 3, 3) };
            // The facade does not take the filter's High priority or centralId 9 and reports
            // Minimum and 0.
            Assert.Equal(FilterPriority.Minimum, facade.Priority);
            Assert.Equal(0, facade.CentralId);

            // A DataContractSerializer round trip keeps the id, name, type and occurrence date.
            DataContractSerializer ser = new DataContractSerializer(typeof(ViewerFilterRestrictionsFacade));
            MemoryStream ms = new MemoryStream();
            ser.WriteObject(ms, facade);
            ms.Position = 0;
            ViewerFilterRestrictionsFacade back = (ViewerFilterRestrictionsFacade)ser.ReadObject(ms);

            Assert.Equal(8, back.FilterId);
            Assert.Equal("Diferencas", back.FilterName);
            Assert.Equal(FilterType.RealTimeFilter, back.FilterType);
            Assert.Equal(new DateTime(2024, 3, 3), back.OccurDate);
        }

        [Fact]
        public void FilterManagementAndWarnings()
        {
            FilterRestrictions f = new FilterRestrictions("Noturno", true, new DateTime(2024, 1, 1));
            List<string> changed = new List<string>();
            f.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // SetManagement sets the filter type, both item flags and the priority. Each change
            // raises PropertyChanged with its property name.
            f.SetManagement(FilterType.RegularFilter, true, true, FilterPriority.Low);

            Assert.True(f.IsActive);
            Assert.True(f.PossibleItemWithoutOpenedTicket);
            Assert.True(f.PossibleItemNotRegistered);
            Assert.Equal(FilterPriority.Low, f.priority);
            Assert.Contains("PossibleItemWithoutOpenedTicket", changed);
        }
    }
}
