/*
 * Contract for calendar subscriptions: resolving a token to a user and unit, listing that user's
 * events, and reading, creating, updating, activating or renaming a subscription.
 */
namespace DordeTro.Interfaces;

using System.Collections.Generic;
using System.Threading.Tasks;
using DordeTro.DTOs.CalendarSubscriptions;

public interface ICalendarService
{
    public Task<CalendarInfoDTO?> GetCalendarInfoByTokenAsync(string token);
    public Task<IEnumerable<CalendarEventDTO>?> GetEventsForUserAsync(CalendarInfoDTO calendarInfo);
    public Task<CalendarSubscriptionDTO?> GetCalendarSubscriptionByUserId(int userId, int unitId);
    public Task<CalendarSubscriptionDTO?> GenerateToken(int userId, int unitId);
    public Task<bool> UpdateCalendarSubscription(CalendarSubscriptionUpdateDTO sub, int userId, int unitId);
    /// <summary>
    /// Addressed by subscription id, unlike the update method, which is keyed by user and unit.
    /// </summary>
    public Task<bool> SetActive(int id, bool active);
    public Task<bool> UpdateCalendarName(int id, string calendarName,int unitId);
}
