/*
 * Drives the POS event state machine through its public calls. People are registered with
 * CheckPerson, and an event is opened with StartEvent or by the first sold item. Details, people
 * and filter alerts are then bound to it, and EndEvent hands the finished Event to the queue.
 * Recorder acts as both the log and the event queue so the tests can inspect logged lines and
 * queued events. NewPos sets the ids and time windows the assertions expect and runs both
 * Initialize calls before any event call.
 */
using System;
using System.Collections.Generic;
using Libs;
using Xunit;

namespace Libs.Tests
{
    public class PosTests
    {
        /// <summary>The caller's parts of a POS: its log and its event queue.</summary>
        private class Recorder : ILogMethods, IEventQueue
        {
            public readonly List<string> lines = new List<string>();
            public readonly List<Event> events = new List<Event>();
            /// <summary>
            /// The context goes before the message so tests can search logged lines for either
            /// part.
            /// </summary>
            public void LogContext(string msg, string ctx, PLogFileLevel logLevel) { lines.Add(ctx + " " + msg); }
            public void LogMessage(string msg, PLogFileLevel logLevel) { lines.Add(msg); }
            public void AddEventToExtract(Event eventToExtract) { events.Add(eventToExtract); }
        }

        private static POS NewPos(Recorder rec)
        {
            // PosId and the two time windows reappear on the finished event as posId, timeBefore
            // and timeAfter. PosNo is the logical number used by the lookups in the last test.
            POS pos = new POS { PosId = 3, PosNo = 12, TimeBefore = 5, TimeAfter = 7 };
            pos.InitializeInternalModules(rec);
            pos.InitializeEventManaer(rec);
            return pos;
        }

        private static Detail Item(int seq, string name)
        {
            // The seq of a sold item is what SeqBelongsToCurrentEvent compares new sequence
            // numbers against.
            return new Detail { detailType = DetailTypes.SellItem, seq = seq, name = name, description = name, when = DateTime.Now };
        }

        [Fact]
        public void TicketFlowHandsTheFinishedEventToTheQueue()
        {
            Recorder rec = new Recorder();
            POS pos = NewPos(rec);
            pos.CheckPerson(new Person("Ana", "10", DateTime.Now, PersonType.Operator));
            pos.CheckPerson(new Person("Joao", "77", DateTime.Now, PersonType.Customer));
            pos.CheckPerson(new Person("Chefe", "1", DateTime.Now, PersonType.Supervisor));

            // Code 55 becomes the code of the queued event.
            pos.StartEvent(MacroEventTypes.TicketOrDocumentOperation, 55, new DateTime(2024, 5, 1, 10, 0, 0));
            pos.BindPersonWithOpenedEvent(PersonType.Operator);
            pos.BindPersonWithOpenedEvent(PersonType.Customer);
            bool bigger;
            // With no sold item yet, sequence 1 is accepted.
            Assert.True(pos.SeqBelongsToCurrentEvent(1, out bigger));
            pos.AddDetailToCurrentEvent(Item(1, "Arroz"));
            Detail cancelled = Item(2, "Feijao");
            // Binding the supervisor copies its name into the detail's supervisorName. After
            // EndEvent the POS supervisor is no longer set.
            pos.BindPersonWithDetail(cancelled, PersonType.Supervisor);
            pos.AddDetailToCurrentEvent(cancelled);
            pos.AddDetailToCurrentEvent(new Detail { detailType = DetailTypes.Payment, name = "Dinheiro", description = "a" });
            pos.AddDetailToCurrentEvent(new Detail { detailType = DetailTypes.Payment, name = "Dinheiro", description = "b" });
            FilterRestrictions flt = new FilterRestrictions("Valor alto", true, DateTime.Today) { filterId = 4 };
            pos.BindAlertWithEvent(flt);
            // The same filter is bound twice, but the event ends with a single facade.
            pos.BindAlertWithEvent(flt);

            Assert.True(pos.IsCurrentEventTicketOrDocumentStarted());
            Assert.Equal("Feijao", pos.SearchOperationOnCurrentEvent(2).name);
            Assert.Equal("Arroz", pos.SearchOperationOnCurrentEvent(null, "Arroz").name);
            Assert.Null(pos.SearchOperationOnCurrentEvent(9));
            // Both payments share a name, and the one added last is returned.
            Assert.Equal("b", pos.SearchForLastPaymentOnCurrentEvent("Dinheiro").description);
            pos.EndEvent();

            // EndEvent queues exactly one event and clears CurrentEvent.
            Event evt = Assert.Single(rec.events);
            Assert.Null(pos.CurrentEvent);
            Assert.Equal(55, evt.code);
            Assert.Equal(3, evt.posId);
            Assert.Equal(5, evt.timeBefore);
            Assert.Equal(7, evt.timeAfter);
            Assert.Equal("Ana", evt.oper.name);
            Assert.Equal("10", evt.oper.code);
            Assert.Equal("Joao", evt.customerName);
            Assert.Equal("Chefe", cancelled.supervisorName);
            Assert.False(pos.Supervisor.IsSet());
            // A ticket started explicitly keeps evalId -1, unlike the not-classified id given to a
            // ticket opened by its first item.
            Assert.Equal(-1, evt.evalId);
            // Four details were added, but the event holds six, and the last one is a Warning.
            Assert.Equal(6, evt.detailLst.Count);
            Assert.Equal(DetailTypes.Warning, evt.detailLst[5].detailType);
            ViewerFilterRestrictionsFacade facade = Assert.Single(evt.filterLst);
            Assert.Equal("Valor alto", facade.FilterName);
            Assert.Equal(4, facade.FilterId);
        }

        [Fact]
        public void FirstSoldItemOpensATicketWithTheDefaultCode()
        {
            Recorder rec = new Recorder();
            POS pos = NewPos(rec);
            Assert.False(pos.IsCurrentEventStarted());

            // A sold item with seq 1 and no open event opens a ticket with code -1 and the
            // not-classified evaluation id.
            pos.AddDetailToCurrentEvent(Item(1, "Pao"));

            Assert.True(pos.IsCurrentEventStarted());
            Assert.True(pos.IsCurrentEventTicketOrDocumentStarted());
            Assert.Equal(-1, pos.CurrentEvent.code);
            Assert.Equal((int)FixedDatabaseIDs.NotClassifiedEvaluationId, pos.CurrentEvent.evalId);
        }

        [Fact]
        public void SequenceRulesCompareWithTheLastSoldItem()
        {
            POS pos = NewPos(new Recorder());
            pos.StartEvent(MacroEventTypes.TicketOrDocumentOperation, null, DateTime.Now);
            pos.AddDetailToCurrentEvent(Item(1, "a"));
            pos.AddDetailToCurrentEvent(Item(2, "b"));
            bool bigger;

            // The last sold seq is 2. Seq 3 follows it and belongs with bigger false, and seq 2
            // repeats and does not belong. Seq 6 skips ahead, so it belongs with bigger true. A
            // null seq throws ArgumentException.
            Assert.True(pos.SeqBelongsToCurrentEvent(3, out bigger));
            Assert.False(bigger);
            Assert.False(pos.SeqBelongsToCurrentEvent(2, out bigger));
            Assert.True(pos.SeqBelongsToCurrentEvent(6, out bigger));
            Assert.True(bigger);
            Assert.Throws<ArgumentException>(() => pos.SeqBelongsToCurrentEvent(null, out bigger));
        }

        [Fact]
        public void PeopleRulesForOpenAndCloseAndExpiry()
        {
            Recorder rec = new Recorder();
            POS pos = NewPos(rec);
            pos.CheckPerson(new Person("Ana", "10", DateTime.Now, PersonType.Operator));
            // With true, GetPerson leaves out the customer registered five minutes earlier. With
            // false, it still returns that customer.
            pos.CheckPerson(new Person("Velho", "2", DateTime.Now.AddMinutes(-5), PersonType.Customer));

            Assert.Same(pos.Operator, pos.GetPerson(DetailTypes.Operator, true));
            Assert.Null(pos.GetPerson(DetailTypes.Customer, true));
            Assert.Same(pos.Customer, pos.GetPerson(DetailTypes.Customer, false));

            // PosOpen binds an empty operator name and no customer, and it clears the POS
            // customer.
            pos.StartEvent(MacroEventTypes.PosOpen, null, DateTime.Now);
            pos.BindPersonWithOpenedEvent(PersonType.Operator);
            pos.BindPersonWithOpenedEvent(PersonType.Customer);
            Assert.Equal("", pos.CurrentEvent.oper.name);
            Assert.Null(pos.CurrentEvent.customerName);
            Assert.False(pos.Customer.IsSet());

            // PosClose binds the operator's name and then clears the POS operator.
            pos.StartEvent(MacroEventTypes.PosClose, null, DateTime.Now);
            pos.BindPersonWithOpenedEvent(PersonType.Operator);
            Assert.Equal("Ana", pos.CurrentEvent.oper.name);
            Assert.False(pos.Operator.IsSet());
            // A person type outside the enum throws ArgumentException.
            Assert.Throws<ArgumentException>(() => pos.CheckPerson(new Person("X", "1", DateTime.Now, (PersonType)9)));
        }

        [Fact]
        public void DetailsWithoutAnOpenEventFail()
        {
            Recorder rec = new Recorder();
            POS pos = NewPos(rec);

            // Unlike the first-item case, a sold item with seq 2 and no open event does not open a
            // ticket and throws.
            Assert.Throws<Exception>(() => pos.AddDetailToCurrentEvent(Item(2, "b")));
            Assert.Throws<OpenedDocumentNotFoundException>(() => pos.SearchOperationOnCurrentEvent(1));
            // With no open event, binding a filter only writes a log line instead of throwing.
            pos.BindAlertWithEvent(new FilterRestrictions("f", true, DateTime.Today));
            Assert.Contains(rec.lines, l => l.Contains("Can't bind filter"));
            pos.StartEvent(MacroEventTypes.TicketOrDocumentOperation, 1, DateTime.Now);
            // Searching with neither a sequence nor a name throws even when an event is open.
            Assert.Throws<ArgumentException>(() => pos.SearchOperationOnCurrentEvent());
        }

        [Fact]
        public void OnlineStateAndLogicalIdLookups()
        {
            POS pos = NewPos(new Recorder());
            pos.PosType = new PosType();
            DateTime t = new DateTime(2024, 1, 1);

            // The first check at t returns false, and the next, one second later, returns true and
            // stores that time in LastOnline.
            Assert.False(pos.VerifyPosOnline(t));
            Assert.True(pos.VerifyPosOnline(t.AddSeconds(1)));
            Assert.Equal(t.AddSeconds(1), pos.LastOnline);
            LeanPOS lean = pos.GetLeanPos();
            Assert.True(lean.IsOnline);
            Assert.Equal(12, lean.PosNo);

            // Both lookups match PosNo 12, not PosId 3, and an unknown number gives null.
            var opList = new Dictionary<POS, List<Operation>> { { pos, new List<Operation>() } };
            var leanList = new Dictionary<LeanPOS, List<Operation>> { { lean, new List<Operation>() } };
            Assert.Same(pos, POS.GetPosFromLogicalId(12, opList));
            Assert.Null(POS.GetPosFromLogicalId(13, opList));
            Assert.Same(lean, LeanPOS.GetLeanPosFromLogicalId(12, leanList));
        }
    }
}
