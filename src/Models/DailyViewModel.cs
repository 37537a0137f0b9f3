/*
 * Pairs one day with its calendar events; both are set once in the constructor and stored as
 * given.
 */
using System;
using System.Collections.Generic;

namespace TalneLin.APIs.Models
{
  public class DailyViewModel
  {
    public DailyViewModel(DateTime day, IEnumerable<CalendarViewEvent> events)
    {
      Day = day;
      Events = events;
    }

    public DateTime Day { get; private set; }

    public IEnumerable<CalendarViewEvent> Events { get; private set; }
  }
}
