/*
 * A time range whose End setter refuses a value earlier than the current start, with GetTimeDiff
 * giving its length in seconds; the empty constructor makes an unbounded range from MinValue to
 * MaxValue.
 */
using System;
using System.Diagnostics;

namespace Libs
{
  [DebuggerDisplay("{start} to {end}")]
  public class Period
  {
      private DateTime start;
      private DateTime end;

      public DateTime Start
      {
          get
          {
              return this.start;
          }
          set
          {
              // start is not checked against end.
              this.start = value;
          }
      }
      public DateTime End
      {
          get
          {
              return this.end;
          }
          set
          {
              if (value < this.start)
              {
                  throw new ArgumentNullException("Cannot set End to a Datetime before start.");
              }
              this.end = value;
          }
      }

      public Period()
      {
          this.start = DateTime.MinValue;
          this.end = DateTime.MaxValue;
      }

      /// <summary>
      /// The fields are widened first so that the End check compares against the new start: st
      /// 10:00 with end 09:00 throws, while an end equal to st is accepted.
      /// </summary>
      public Period(DateTime st, DateTime end)
      {
          this.start = DateTime.MinValue;
          this.end = DateTime.MaxValue;
          this.Start = st;
          this.End = end;
      }

      /// <summary>
      /// 09:00 to 09:01:30 gives 90.0; fractions of a second are kept in the double.
      /// </summary>
      public double GetTimeDiff()
      {
          return (this.End - this.Start).TotalSeconds;
      }
  }
}
