/*
 * Manages calendar subscription rows, one per user and unit, each holding a random token, an
 * expiry and an active flag. GenerateToken and GetCalendarSubscriptionByUserId return the row
 * through MapToDto, which builds a subscribe URL from configuration. GetCalendarInfoByTokenAsync
 * turns a token into the user and unit. GetEventsForUserAsync then takes that result and lists the
 * matching tasks as timed events. Every write is committed through SaveChangesAsync on
 * _taskDB.Instance.
 */
using System.Text;
using Microsoft.Extensions.Configuration;
using PELVAVIOAuthService.Configurations;
using DordeTro.DTOs.CalendarSubscriptions;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;

using Microsoft.EntityFrameworkCore;

namespace DordeTro.Services;

public class CalendarService : ICalendarService
{
    private readonly IApplicationDbContext _taskDB;
    private readonly IConfiguration _configuration;

    public CalendarService(IApplicationDbContext taskDB, IConfiguration configuration)
    {
        _taskDB = taskDB;
        _configuration = configuration;
    }

    /// <summary>
    /// Keeps a single row per user and unit: an existing row gets a fresh token, so any previously
    /// issued URL stops matching. Expiry is 180 days from now; for example, a call at midnight UTC
    /// on day 0 expires at midnight on day 180.
    /// </summary>
    public async Task<CalendarSubscriptionDTO> GenerateToken(int userId, int unitId)
    {
        try
        {
            var now = DateTime.UtcNow;
            var recommendedRotationDays = 180;
            var expiresAt = now.AddDays(recommendedRotationDays);

            // 1) Rotate the token on the existing row if present
            var existing = await _taskDB.TasksCalendarSubscriptions
                .FirstOrDefaultAsync(x => x.UserId == userId && x.UnitId == unitId);

            // The row is reused whatever its active flag or expiry, so regenerating also
            // re-enables a switched-off subscription.
            if (existing is not null)
            {
                existing.Token = GenerateSecureToken();
                existing.CreatedAt = now;
                existing.ExpiresAt = expiresAt;
                existing.IsActive = true;

                await _taskDB.Instance.SaveChangesAsync();

                return MapToDto(existing);
            }

            // 2) Insert new row
            var entity = new TasksCalendarSubscription
            {
                UserId = userId,
                UnitId = unitId,
                Token = GenerateSecureToken(),
                CalendarName = "My Calendar",
                CreatedAt = now,
                ExpiresAt = expiresAt,
                IsActive = true
            };

            // Id is filled in by the save, so MapToDto below sees the database id.
            _taskDB.TasksCalendarSubscriptions.Add(entity);
            await _taskDB.Instance.SaveChangesAsync();

            return MapToDto(entity);
        }
        catch (Exception ex)
        {
            // Rethrow with original message
            throw new Exception(ex.Message);
        }
    }
    
    #region Private
    
    /// <summary>
    /// Format "N" gives 32 hex digits with no hyphens or braces.
    /// </summary>
    private static string GenerateSecureToken()
    {
        return Guid.NewGuid().ToString("N"); // 32 hex chars, safe for URL
    }

    /// <summary>
    /// The base URL is rebuilt on every call. A non-blank ASSETMANAGEMENT_URL wins over
    /// AppSettings, and the text before the first "asset" is kept. For example, "x/asset_api"
    /// becomes "x/" and then "x/tasks_api". The search is case-sensitive, and if "asset" is absent
    /// IndexOf returns -1 and Substring throws.
    /// </summary>
    private CalendarSubscriptionDTO MapToDto(TasksCalendarSubscription entity)
    {
        var _appSettings = _configuration.GetSection("AppSettings").Get<AppSettings>();
        var assetUrl = !string.IsNullOrWhiteSpace(_configuration["ASSETMANAGEMENT_URL"]) ? _configuration["ASSETMANAGEMENT_URL"] : _appSettings.PELVAVIOAssetManagementApiUrl;
        var authUrl = assetUrl.Substring(0, assetUrl.IndexOf("asset"));
        var hostBase = authUrl + "tasks_api";
        
        return new CalendarSubscriptionDTO
        {
            Id = entity.Id,
            UserId = entity.UserId,
            UnitId = entity.UnitId,
            Token = entity.Token,
            CalendarName = entity.CalendarName,
            CreatedAt = entity.CreatedAt,
            LastUsedAt = entity.LastUsedAt,
            ExpiresAt = entity.ExpiresAt,
            IsActive = entity.IsActive,
            ApiUrl = $"{hostBase}/api/icsCalendar/subscribe?token={entity.Token}"
        };
    }
    #endregion
    
    public async Task<CalendarInfoDTO?> GetCalendarInfoByTokenAsync(string token)
    {
        // Only active, unexpired rows match, so a switched-off or expired token returns null.
        var calendarSub = await _taskDB.TasksCalendarSubscriptions
            .FirstOrDefaultAsync(cs => cs.Token == token && cs.IsActive && cs.ExpiresAt > DateTime.UtcNow);

        if (calendarSub == null) return null;

        // Every successful lookup records its use time and writes it immediately.
        calendarSub.LastUsedAt = DateTime.UtcNow;
        await _taskDB.Instance.SaveChangesAsync();

        var res = new CalendarInfoDTO
        {
            UnitId = calendarSub.UnitId,
            UserId = calendarSub.UserId,
            CalendarName = calendarSub.CalendarName
        };

        return res;
    }

    /// <summary>
    /// Expiry is not checked here, so an active but expired row is still returned; any exception,
    /// including a URL parse failure in MapToDto, yields null.
    /// </summary>
    public async Task<CalendarSubscriptionDTO?> GetCalendarSubscriptionByUserId(int userId, int unitId)
    {
        try
        {
            var calendarSub = await _taskDB.TasksCalendarSubscriptions
                .FirstOrDefaultAsync(cs => cs.UserId == userId && cs.UnitId == unitId && cs.IsActive == true);
        
            if (calendarSub == null) return null;
        
            var _appSettings = _configuration.GetSection("AppSettings").Get<AppSettings>();
            var assetUrl = !string.IsNullOrWhiteSpace(_configuration["ASSETMANAGEMENT_URL"]) ? _configuration["ASSETMANAGEMENT_URL"] : _appSettings.PELVAVIOAssetManagementApiUrl;
            var authUrl = assetUrl.Substring(0, assetUrl.IndexOf("asset"));
        
            var res = MapToDto(calendarSub);

            return res;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    /// <summary>
    /// Activities and priority are loaded eagerly because BuildDescription reads them for every
    /// task.
    /// </summary>
    public async Task<IEnumerable<CalendarEventDTO>?> GetEventsForUserAsync(CalendarInfoDTO calendarInfo)
    {
        // Only the subscription's unit's tasks on which the user is an agent are listed.
        var tasks = await _taskDB.TasksTasks
            .Include(t => t.Priority)
            .Include(t => t.TasksTaskActivities)
            .Include(ta => ta.TasksTaskAgents)
            .Where(t => t.UnitId == calendarInfo.UnitId && t.TasksTaskAgents.Any(a => a.AgentId == calendarInfo.UserId))
            .ToListAsync();

        var events = new List<CalendarEventDTO>();

        foreach (var task in tasks)
        {
            DateTime? start = null;
            DateTime? end = null;

            // The start time comes from the started date, else the due date; with neither set the
            // task is skipped. Started 09:00 with EstimatedDuration 90 ends 10:30; a null or zero
            // duration, or any due-date-only task, gets one hour.
            if (task.StartedDate.HasValue)
            {
                start = task.StartedDate.Value;

                if (task.EstimatedDuration is > 0)
                    end = start.Value.AddMinutes(task.EstimatedDuration.Value);
                else
                    end = start.Value.AddHours(1);
            }
            else if (task.DueDate.HasValue)
            {
                start = task.DueDate.Value;
                end = start.Value.AddHours(1);
            }

            if (start is null || end is null)
                continue;

            // The id is prefixed, as in "task-42"; SpecifyKind only relabels the stored times as
            // UTC and does not convert them.
            events.Add(new CalendarEventDTO
            {
                Id = $"task-{task.Id}",
                Title = task.Subject,
                Description = BuildDescription(task),
                Location = null,
                StartUtc = DateTime.SpecifyKind(start.Value, DateTimeKind.Utc),
                EndUtc = DateTime.SpecifyKind(end.Value, DateTimeKind.Utc)
            });
        }

        return events;
    }

    /// <summary>
    /// Joins the description, a blank line, the priority and the activity list; Trim drops the
    /// trailing newline, and a task with none of these yields an empty string, not null.
    /// </summary>
    private static string? BuildDescription(TasksTask task)
    {
        var sb = new StringBuilder();

        if (!string.IsNullOrWhiteSpace(task.Description))
        {
            sb.AppendLine(task.Description);
            sb.AppendLine();
        }

        if (task.Priority != null)
            sb.AppendLine($"Priority: {task.Priority.Type}");

        if (task.TasksTaskActivities != null && task.TasksTaskActivities.Any())
        {
            sb.AppendLine("Activities:");
            // Activities without an OrderIndex sort last; ones with a blank description are
            // skipped, though the header is still written.
            foreach (var x in task.TasksTaskActivities.OrderBy(a => a.OrderIndex ?? int.MaxValue))
            {
                // Finished activities get a check mark, and all others, including those with a
                // null IsFinished, get a bullet.
                var check = x.IsFinished == true ? "✔" : "•";
                if (!string.IsNullOrWhiteSpace(x.Description))
                {
                    sb.AppendLine($"{check} {x.Description}");
                }
            }
        }

        return sb.ToString().Trim();
    }

    /// <summary>
    /// Only an active row with both the id and the unit matching is renamed; a null name throws at
    /// Trim.
    /// </summary>
    public async Task<bool> UpdateCalendarName(int id, string calendarName, int unitId)
    {
        var entity = await _taskDB.TasksCalendarSubscriptions
            .FirstOrDefaultAsync(x => x.Id == id && x.UnitId == unitId && x.IsActive == true);

        if (entity is null) return false;

        entity.CalendarName = calendarName.Trim();
        await _taskDB.Instance.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Matches the row by user and unit regardless of its active flag, so this can also re-enable a
    /// subscription.
    /// </summary>
    public async Task<bool> UpdateCalendarSubscription(CalendarSubscriptionUpdateDTO sub, int userId, int unitId)
    {
        var entity = await _taskDB.TasksCalendarSubscriptions
            .FirstOrDefaultAsync(x => x.UserId == userId && x.UnitId == unitId);

        if (entity is null) return false;

        // A null name or expiry leaves the stored one; IsActive is always taken.
        if (sub.CalendarName != null) entity.CalendarName = sub.CalendarName.Trim();
        entity.ExpiresAt = sub.ExpiresAt ?? entity.ExpiresAt;
        entity.IsActive = sub.IsActive;
        await _taskDB.Instance.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Looks the row up by id alone, with no user or unit filter.
    /// </summary>
    public async Task<bool> SetActive(int id, bool active)
    {
        var entity = await _taskDB.TasksCalendarSubscriptions
            .FirstOrDefaultAsync(x => x.Id == id);

        if (entity is null) return false;

        entity.IsActive = active;
        await _taskDB.Instance.SaveChangesAsync();
        return true;
    }
}
