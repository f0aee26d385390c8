/*
 * Holds one calendar event: its identifier, title, description, location, and start and end times
 * whose names mark them as UTC.
 */
using System;
namespace DordeTro.DTOs.CalendarSubscriptions;

public class CalendarEventDTO
{
        public string Id { get; set; } = null;
        public string Title { get; set; } = null;
        public string Description { get; set; }
        public string Location { get; set; }
        public DateTime StartUtc { get; set; }
        public DateTime EndUtc { get; set; }
}
