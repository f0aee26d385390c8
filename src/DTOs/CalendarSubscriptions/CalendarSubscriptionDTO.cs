/*
 * Shapes for a calendar subscription: the full record with its token, timestamps and active flag,
 * a partial update of name, expiry and activity, and a name-only update.
 */
namespace DordeTro.DTOs.CalendarSubscriptions;

using System;

public class CalendarSubscriptionDTO
{
    public int Id { get; set; }
    public int UnitId { get; set; }
    public int UserId { get; set; }
    public string Token { get; set; }
    public string? CalendarName { get; set; }

    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUsedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public bool IsActive { get; set; }

    public string? ApiUrl { get; set; }
}

public class CalendarSubscriptionUpdateDTO
{
    public string? CalendarName { get; set; } = null;
    public DateTime? ExpiresAt { get; set; }
    /// <summary>
    /// A non-nullable bool, so input that omits it binds as false.
    /// </summary>
    public bool IsActive { get; set; }
}

public class UpdateCalendarNameDTO
{
    public string? CalendarName { get; set; }
}
