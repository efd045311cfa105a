/*
 * Holds the live state of one point of sale while its transaction stream is processed: the open
 * event, the operator, customer and supervisor last identified, and the interfaces used for
 * logging and for queuing finished events. Setup calls come first: InitializeInternalModules
 * creates the three person slots and the log prefix, FillCoreConfigs loads configuration before
 * FillInterfaces writes into it, and InitializeEventManaer supplies the queue that EndEvent uses.
 * During processing, StartEvent or a first sale item opens an event, details and persons are bound
 * to it, and EndEvent hands it to the queue and clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace Libs
{
    public class POS : LeanPOS
    {
        public ProcCoreConfigs coreConfigs;
        public string POS_IDENTIFIER;
        public ILogMethods currentLog;
        public IEventQueue videoManager;
        public bool configPos = true;

        public int ExternalPosId { get; set; }
        public int TimeBefore { get; set; }
        public int TimeAfter { get; set; }
        public int VideoResolution { get; set; }
        public int VideoFrequency { get; set; }
        public bool IsProcessing { get; set; }
        public bool IsActive { get; set; }
        public Device Device { get; set; }
        /// <summary>
        /// Only StartEvent, EndEvent and ResetCurrentEvent change this; null means no event is
        /// open, and the search and add methods check for that before touching it.
        /// </summary>
        public Event CurrentEvent { get; private set; }
        public Person Operator { get; set; }
        public Person Customer { get; set; }
        public Person Supervisor { get; set; }
        public DateTime LastOnline { get; set; }
        public int CurrentItemSeq { get; set; }


        public bool IsOnline { get; set; }

        /// <summary>
        /// Call this after PosId and PosNo are set, because POS_IDENTIFIER is formatted from them
        /// only once, here: PosId 12 and PosNo 3 give "POS [BD ID 12]-[POSNO 3]". It also replaces
        /// any existing Operator, Customer and Supervisor with fresh empty persons.
        /// </summary>
        public void InitializeInternalModules(ILogMethods logMethods)
        {
            currentLog = logMethods;
            POS_IDENTIFIER = String.Format("POS [BD ID {0}]-[POSNO {1}]", PosId, PosNo);
            Customer = new Person(PersonType.Customer);
            Operator = new Person(PersonType.Operator);
            Supervisor = new Person(PersonType.Supervisor);
        }

        public void InitializeEventManaer(IEventQueue eventManager)
        {
            videoManager = eventManager;
        }

        /// <summary>
        /// Replaces coreConfigs with a new instance that the database fills for this PosId. Run it
        /// before FillInterfaces, which writes into coreConfigs; running it again discards
        /// interfaces set earlier.
        /// </summary>
        public void FillCoreConfigs(RendanexDatabase gateDb)
        {
            coreConfigs = new ProcCoreConfigs();
            gateDb.GetProcConfigs(PosId, ref coreConfigs);
        }

        /// <summary>
        /// Does the same lookup as LeanPOS.GetLeanPosFromLogicalId over POS keys: the first key
        /// whose PosNo equals logicalId, or null.
        /// </summary>
        public static POS GetPosFromLogicalId(int logicalId, Dictionary<POS, List<Operation>> _opList)
        {
            return _opList.Where(x => x.Key.PosNo == logicalId).Select(x => x.Key).FirstOrDefault();
        }

        /// <summary>
        /// A null argument keeps the interface already in coreConfigs and in currentLog.
        /// </summary>
        public void FillInterfaces(ILogMethods logMethods, IWarningManagement warningMethods)
        {
            if (logMethods != null)
                coreConfigs.logMethods = logMethods;

            if (warningMethods != null)
                coreConfigs.wMethods = warningMethods;

            currentLog = logMethods ?? currentLog;
        }

        /// <summary>
        /// Returns true only when the point was already marked online; both branches set LastOnline
        /// to time. The first call after going offline switches the point online and returns false,
        /// and the next call returns true.
        /// </summary>
        public bool VerifyPosOnline(DateTime time)
        {
            bool posWasAlreadyOnline = false;
            if (IsOnline)
            {
                LastOnline = time;
                posWasAlreadyOnline = true;
            }
            else
            {
                IsOnline = true;
                LastOnline = time;
            }
            return posWasAlreadyOnline;
        }

        /// <summary>
        /// Operator is returned whenever its name is non-blank, with no timeout. Customer and
        /// Supervisor also need a non-blank name and, when mustCheckTimeout is set, an informedTime
        /// that Utils.ExpiredTimeout with limit 60 does not flag. Otherwise the result is null,
        /// including for detail types other than these three.
        /// </summary>
        public Person GetPerson(DetailTypes dt, bool mustCheckTimeout)
        {
            Person retPerson = null;
            if (dt == DetailTypes.Operator)
            {
                if (!string.IsNullOrWhiteSpace(Operator.name))
                {
                    retPerson = Operator;
                }
            }
            else
            {
                // Customer uses its own informedTime, while Supervisor and any other detail type
                // use Supervisor.informedTime; when mustCheckTimeout is false nothing counts as
                // expired.
                bool hasExpired = mustCheckTimeout ? Utils.ExpiredTimeout(DateTime.Now, dt == DetailTypes.Customer ?
                Customer.informedTime : Supervisor.informedTime, 60) : false;

                if (dt == DetailTypes.Customer && !string.IsNullOrWhiteSpace(Customer.name) && !hasExpired)
                {
                    retPerson = Customer;
                }
                else if (dt == DetailTypes.Supervisor && !string.IsNullOrWhiteSpace(Supervisor.name) && !hasExpired)
                {
                    retPerson = Supervisor;
                }
            }
            return retPerson;
        }

        /// <summary>
        /// Expects an open CurrentEvent. A set Customer or Supervisor is consumed exactly once: it
        /// is reset whether it was copied or expired, so a later event never inherits it.
        /// </summary>
        public void BindPersonWithOpenedEvent(PersonType type)
        {
            switch (type)
            {
                case PersonType.Customer:
                    {
                        if (Customer.IsSet())
                        {
                            // An expired identification is dropped without being recorded on the
                            // event.
                            if (Customer.IsTimeoutExpired(60))
                            {
                                Customer.ResetPerson();
                            }
                            else
                            {
                                CurrentEvent.customerName = Customer.name;
                                CurrentEvent.customerCode = Customer.code;
                                Customer.ResetPerson();
                            }
                        }
                    }
                    break;
                case PersonType.Supervisor:
                    {
                        if (Supervisor.IsSet())
                        {
                            if (Supervisor.IsTimeoutExpired(60))
                            {
                                Supervisor.ResetPerson();
                            }
                            else
                            {
                                CurrentEvent.supervisorName = Supervisor.name;
                                CurrentEvent.supervisorCode = Supervisor.code;
                                Supervisor.ResetPerson();
                            }
                        }

                    }
                    break;
                case PersonType.Operator:
                    {
                        if (Operator.IsSet())
                        {
                            // The operator is not consumed: it is copied onto every event except
                            // PosOpen and kept across events until a PosClose event resets it
                            // after the copy.
                            if (CurrentEvent.evtType != MacroEventTypes.PosOpen)
                            {
                                CurrentEvent.oper.name = Operator.name;
                                CurrentEvent.oper.code = Operator.code;
                            }
                            if (CurrentEvent.evtType == MacroEventTypes.PosClose)
                            {
                                Operator.ResetPerson();
                            }
                        }
                        else
                        {
                            currentLog.LogContext("Can't Assign operator to EVENT because isn't set", POS_IDENTIFIER, PLogFileLevel.PLogFileRelease);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// seq takes precedence, so when both arguments are given the description is ignored. Only
        /// SellItem and SellItemEx details are searched, the first match wins, and null means no
        /// match. It throws when no event is open, or when seq is null and the description is
        /// blank.
        /// </summary>
        public Detail SearchOperationOnCurrentEvent(int? seq = null, string description = "")
        {
            if (CurrentEvent == null)
            {
                throw new OpenedDocumentNotFoundException("There is no event opened.");
            }

            Detail detail = null;

            if (seq != null)
            {
                detail = CurrentEvent.detailLst.Where(x => x.seq == seq && x.detailType.IsOneOf(DetailTypes.SellItem, DetailTypes.SellItemEx)).FirstOrDefault();
            }
            else if (!String.IsNullOrWhiteSpace(description))
            {
                detail = CurrentEvent.detailLst.Where(x => x.description == description && x.detailType.IsOneOf(DetailTypes.SellItem, DetailTypes.SellItemEx)).FirstOrDefault();
            }
            else
            {
                throw new ArgumentException("Both arguments aren't filled.");
            }
            return detail;
        }

        /// <summary>
        /// LastOrDefault picks the most recently added Payment detail with this name, or null; an
        /// open CurrentEvent is expected.
        /// </summary>
        public Detail SearchForLastPaymentOnCurrentEvent(string name)
        {
            return CurrentEvent.detailLst.Where(x => x.detailType == DetailTypes.Payment && x.name == name).LastOrDefault();
        }


        #region Event Methods
        /// <summary>
        /// Replaces any open event without queuing it. A null code leaves Event.code as Event
        /// initialises it. The border times come from TimeBefore and TimeAfter, and posId comes
        /// from PosId.
        /// </summary>
        public void StartEvent(MacroEventTypes eventType, int? code, DateTime startTime)
        {
            CurrentEvent = new Event();
            currentLog.LogContext(String.Format("Starting Event - [EventType - {0}] [EventCode - {1}]", eventType, code), POS_IDENTIFIER, PLogFileLevel.PLogFileNormal);
            CurrentEvent.SetEventBorderTime(TimeBefore, TimeAfter);
            CurrentEvent.evtType = eventType;
            if (code != null)
            {
                CurrentEvent.code = (int)code;
            }
            CurrentEvent.start = startTime;
            CurrentEvent.posId = PosId;
        }

        /// <summary>
        /// The finally clears CurrentEvent even when queuing throws, so a failed hand-off cannot
        /// leave the old event open to collect later details; the exception still reaches the
        /// caller.
        /// </summary>
        public void EndEvent()
        {
            try
            {
                videoManager.AddEventToExtract(CurrentEvent);
            }
            finally
            {
                ResetCurrentEvent();
            }
        }

        public void ResetCurrentEvent()
        {
            CurrentEvent = null;
        }

        /// <summary>
        /// With no open event, only a sale item with seq 1 is accepted: it opens a
        /// TicketOrDocumentOperation event at the current time with no code. Any other detail
        /// throws.
        /// </summary>
        public void AddDetailToCurrentEvent(Detail dt)
        {
            if (CurrentEvent == null)
            {
                if (dt.detailType.IsOneOf(DetailTypes.SellItem, DetailTypes.SellItemEx) && dt.seq == 1)
                {
                    StartEvent(MacroEventTypes.TicketOrDocumentOperation, null, DateTime.Now);
                }
                else
                {
                    throw new Exception(string.Format("Trying to add a Detail {0} in an empty Event", dt.detailType.ToString()));
                }

            }
            CurrentEvent.detailLst.Add(dt);
        }

        /// <summary>
        /// The expected seq is one past the last SellItem or SellItemEx in the current event, or 1
        /// when there is none. With last seq 3 the expected value is 4: code 4 returns true with
        /// the flag false, code 2 returns false, and code 6 is logged and returns true with the
        /// flag true. A null code throws after setting the flag to false, and an open CurrentEvent
        /// is required.
        /// </summary>
        public bool SeqBelongsToCurrentEvent(int? code, out bool seqIsBiggerThanExpected)
        {
            seqIsBiggerThanExpected = false;
            if (code != null)
            {
                var lastDetailSeq = CurrentEvent.detailLst.Where(x => x.detailType == DetailTypes.SellItem || x.detailType == DetailTypes.SellItemEx).LastOrDefault();
                int expectedSeq = lastDetailSeq != null ? lastDetailSeq.seq + 1 : 1;

                if (expectedSeq != code)
                {
                    if (code < expectedSeq)
                    {
                        seqIsBiggerThanExpected = false;
                        return false;
                    }
                    else
                    {
                        currentLog.LogContext(string.Format("The Seq expected was [{0}] but received [{1}]", expectedSeq, code), POS_IDENTIFIER, PLogFileLevel.PLogFileRelease);
                        seqIsBiggerThanExpected = true;
                    }
                }
                return true;
            }
            else
            {
                seqIsBiggerThanExpected = false;
                throw new ArgumentException("Code doesn't has a value");
            }
        }

        /// <summary>
        /// Blank names are ignored before the type is examined, so an unsupported type only throws
        /// when a name is present.
        /// </summary>
        public void CheckPerson(Person p)
        {
            if (!string.IsNullOrWhiteSpace(p.name))
            {
                Person personToCheck;
                switch (p.type)
                {
                    case PersonType.Operator:
                        personToCheck = Operator;
                        break;
                    case PersonType.Customer:
                        personToCheck = Customer;
                        break;
                    case PersonType.Supervisor:
                        personToCheck = Supervisor;
                        break;
                    default:
                        throw new ArgumentException("The Person method is implemented to manage only customers, operators and supervisors");
                }

                // Verifica se eh uma identificacao nova
                if (string.IsNullOrWhiteSpace(personToCheck.code) || !personToCheck.code.Equals(p.code) ||
                    string.IsNullOrWhiteSpace(personToCheck.name) || !personToCheck.name.Equals(p.name))
                {
                    // The slot is overwritten only when the stored code or name is blank or
                    // differs. Repeating the same identification keeps the first informedTime, so
                    // the timeout checks in the binding methods count from the first report, not
                    // the latest.
                    personToCheck.code = p.code;
                    personToCheck.name = p.name;
                    personToCheck.informedTime = p.informedTime;
                }
            }
        }

        /// <summary>
        /// Resets the slot for Operator, Customer or Supervisor; any other detail type changes
        /// nothing.
        /// </summary>
        private void ResetPerson(DetailTypes dt)
        {
            if (dt == DetailTypes.Operator)
                Operator.ResetPerson();
            if (dt == DetailTypes.Customer)
                Customer.ResetPerson();
            if (dt == DetailTypes.Supervisor)
                Supervisor.ResetPerson();
        }

        /// <summary>
        /// Binds the supervisor to the detail if it is set and its timeout has not expired.
        /// </summary>
        public void BindPersonWithDetail(Detail dt, PersonType type)
        {
            // Other types are only logged, and the supervisor stays pending.
            if (type != PersonType.Supervisor)
            {
                currentLog.LogContext("Can't vinculate this type of person to a Detail.", POS_IDENTIFIER, PLogFileLevel.PLogFileRelease);
                return;
            }

            // Unlike BindPersonWithOpenedEvent, an expired supervisor is left in place here rather
            // than reset. A bound supervisor is reset, so it attaches to at most one detail.
            if (Supervisor.IsSet() && !Supervisor.IsTimeoutExpired(60))
            {
                dt.supervisorCode = Supervisor.code;
                dt.supervisorName = Supervisor.name;
                Supervisor.ResetPerson();
            }
        }

        /// <summary>
        /// Returns false when no event is open; otherwise it returns what Event.IsEventStarted
        /// reports.
        /// </summary>
        public bool IsCurrentEventStarted()
        {
            if (CurrentEvent != null && CurrentEvent.IsEventStarted())
            {
                return true;
            }
            return false;
        }

        public bool IsCurrentEventTicketOrDocumentStarted()
        {
            if (CurrentEvent != null && CurrentEvent.IsTicketOrDocumentStarted())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method verify if a filter already applied is bieng found again in the same Operation.
        /// For example:
        /// VALUE = 2000
        /// FILTER = VALUE > 1500
        /// If this second scenario occurs, not only the Ticket is marked, but also the filter.
        /// </summary>
        /// <param name="filter"></param>
        public void BindAlertWithEvent(FilterRestrictions filter)
        {
            if (IsCurrentEventTicketOrDocumentStarted())
            {
                ViewerFilterRestrictionsFacade toAdd = new ViewerFilterRestrictionsFacade(filter);

                bool filterAlreadyHasBeenApplied = false;
                // A filter counts as already applied when either its name or its id matches an
                // entry, so each filter is stored at most once.
                foreach (ViewerFilterRestrictionsFacade cf in CurrentEvent.filterLst)
                {
                    if (cf.FilterName == toAdd.FilterName || cf.FilterId == toAdd.FilterId)
                    {
                        filterAlreadyHasBeenApplied = true;
                    }
                }

                if (!filterAlreadyHasBeenApplied)
                {
                    CurrentEvent.filterLst.Add(toAdd);
                }

                // These steps run on every call, repeats included: evalId becomes -1 and a Warning
                // detail named after the filter is appended.
                CurrentEvent.evalId = -1;
                Detail warningDetail = new Detail();
                warningDetail.detailType = DetailTypes.Warning;
                warningDetail.name = filter.Name;
                warningDetail.when = DateTime.Now;

                // The event is already open here, so AddDetailToCurrentEvent appends directly and
                // skips its seq-1 rule.
                AddDetailToCurrentEvent(warningDetail);
            }
            else
            {
                // With no open ticket or document nothing is recorded on any event; only this log
                // line is written.
                currentLog.LogContext(string.Format("Error - Can't bind filter to a non-opened document FID = [{0}] FNAME = [{1}]", filter.filterId, filter.Name), POS_IDENTIFIER, PLogFileLevel.PLogFileRelease);
            }
        }
        #endregion

        /// <summary>
        /// Builds a new plain LeanPOS that copies only the DataMember properties, leaving out
        /// runtime state such as persons, configs and the current event.
        /// </summary>
        public LeanPOS GetLeanPos()
        {
            return new LeanPOS()
            {
                Channel = this.Channel,
                PosId = this.PosId,
                ScreenText = this.ScreenText,
                StationId = this.StationId,
                IsLicensed = this.IsLicensed,
                IsOnline = this.IsOnline,
                PosNo = this.PosNo,
                PosType = this.PosType
            };
        }
    }   
}
