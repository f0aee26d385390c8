/*
 * Identifies a user's calendar within a unit, titled "My Calendar" unless set.
 */
namespace DordeTro.DTOs.CalendarSubscriptions;

public class CalendarInfoDTO
{
    public int UserId { get; set; }
    public int UnitId { get; set; }
    public string CalendarName { get; set; } = "My Calendar";
}
