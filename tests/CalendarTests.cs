/*
 * Runs the calendar-subscription service through a fresh TestHost in each test, calling it via
 * host.Run. The first test follows one subscription for user 7 through creation, renaming, an
 * expiry update, reading back, switching off and regenerating. The second resolves a token to its
 * user and unit, checks which of that user's tasks become feed events, and shows that an expired
 * or switched-off subscription no longer resolves. Each step relies on the state the earlier calls
 * left, so the asserts must stay in the order written.
 */
using DordeTro.DTOs.CalendarSubscriptions;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;

namespace DordeTro.Tests;

public class CalendarTests
{
    [Fact]
    public async Task SubscriptionIsGeneratedRenamedUpdatedAndSwitchedOff()
    {
        await using var host = await TestHost.StartAsync();

        var sub = await host.Run<ICalendarService, CalendarSubscriptionDTO?>(s => s.GenerateToken(7, TestHost.Unit));
        Assert.Equal($"{host.Server.BaseUrl}tasks_api/api/icsCalendar/subscribe?token={sub!.Token}", sub.ApiUrl);
        Assert.Equal(("My Calendar", true), (sub.CalendarName, sub.IsActive));

        // The padded name comes back as Work in the later read-back, so surrounding spaces are
        // trimmed. The same call with a different unit is refused.
        Assert.True(await host.Run<ICalendarService, bool>(s => s.UpdateCalendarName(sub.Id, " Work ", TestHost.Unit)));
        Assert.False(await host.Run<ICalendarService, bool>(s => s.UpdateCalendarName(sub.Id, "Other", TestHost.Unit + 1)));
        var expires = new DateTime(2030, 1, 2, 3, 4, 5);
        Assert.True(await host.Run<ICalendarService, bool>(s => s.UpdateCalendarSubscription(new CalendarSubscriptionUpdateDTO { ExpiresAt = expires, IsActive = true }, 7, TestHost.Unit)));
        // User 8 has no subscription, so the update returns false and does not create one.
        Assert.False(await host.Run<ICalendarService, bool>(s => s.UpdateCalendarSubscription(new CalendarSubscriptionUpdateDTO { IsActive = true }, 8, TestHost.Unit)));

        var read = await host.Run<ICalendarService, CalendarSubscriptionDTO?>(s => s.GetCalendarSubscriptionByUserId(7, TestHost.Unit));
        Assert.Equal((sub.Id, sub.Token, "Work", expires, sub.ApiUrl), (read!.Id, read.Token, read.CalendarName, read.ExpiresAt!.Value, read.ApiUrl));

        // Once switched off, the subscription is not returned when reading by user. GenerateToken
        // below still reuses the same row id and keeps the name, but issues a new token and sets
        // it active again.
        Assert.True(await host.Run<ICalendarService, bool>(s => s.SetActive(sub.Id, false)));
        Assert.False(await host.Run<ICalendarService, bool>(s => s.SetActive(sub.Id + 1, false)));
        Assert.Null(await host.Run<ICalendarService, CalendarSubscriptionDTO?>(s => s.GetCalendarSubscriptionByUserId(7, TestHost.Unit)));

        var again = await host.Run<ICalendarService, CalendarSubscriptionDTO?>(s => s.GenerateToken(7, TestHost.Unit));
        Assert.Equal((sub.Id, true, "Work"), (again!.Id, again.IsActive, again.CalendarName));
        Assert.NotEqual(sub.Token, again.Token);
    }

    [Fact]
    public async Task TokenResolvesToItsUserUntilSwitchedOffAndFeedListsDatedTasks()
    {
        await using var host = await TestHost.StartAsync();
        await host.AddUsers(7, 8);
        var sub = await host.Run<ICalendarService, CalendarSubscriptionDTO?>(s => s.GenerateToken(7, TestHost.Unit));

        var info = await host.Run<ICalendarService, CalendarInfoDTO?>(s => s.GetCalendarInfoByTokenAsync(sub!.Token));
        Assert.Equal((7, TestHost.Unit, "My Calendar"), (info!.UserId, info.UnitId, info.CalendarName));

        var start = new DateTime(2026, 3, 2, 9, 0, 0);
        // Local helper. The given agent is the only assignee and user 8 is the creator. The unit
        // defaults to TestHost.Unit, and the helper returns the new task id.
        async Task<int> Add(string subject, int agent, DateTime? started, DateTime? due, int? minutes, int unit = TestHost.Unit) =>
            await host.Run<ITasksService, int>(s => s.AddTask(new TaskAddDTO
            {
                Subject = subject, TaskSolutionTypeId = 1, Agents = [new TaskAgentDTO { Id = agent }],
                StartedDate = started, DueDate = due, EstimatedDuration = minutes,
            }, 8, [], unit, null));
        var timed = await Add("Timed", 7, start, start.AddDays(1), 90);
        var due = await Add("Due", 7, null, start, null);
        await Add("Undated", 7, null, null, 30);
        await Add("Someone else's", 8, start, null, 30);
        await Add("Other unit", 7, start, null, 30, TestHost.Unit + 1);

        // Only user 7's two dated tasks in this unit appear. Undated has no dates, one task
        // belongs to agent 8 and one is in another unit. Due has no start, so it begins at its due
        // date and lasts one hour. Timed runs its estimated 90 minutes from its start, 9:00 to
        // 10:30, rather than to its due date.
        var events = (await host.Run<ICalendarService, IEnumerable<CalendarEventDTO>?>(s => s.GetEventsForUserAsync(info)))!.OrderBy(e => e.Title).ToList();
        Assert.Equal(
            [($"task-{due}", "Due", start, start.AddHours(1)), ($"task-{timed}", "Timed", start, start.AddMinutes(90))],
            events.Select(e => (e.Id, e.Title, e.StartUtc, e.EndUtc)));
        Assert.Equal(DateTimeKind.Utc, events[0].StartUtc.Kind);

        // An expiry one day in the past stops the token from resolving, even though the
        // subscription is still marked active.
        var expired = await host.Run<ICalendarService, CalendarSubscriptionDTO?>(s => s.GenerateToken(8, TestHost.Unit));
        Assert.True(await host.Run<ICalendarService, bool>(s => s.UpdateCalendarSubscription(new CalendarSubscriptionUpdateDTO { ExpiresAt = DateTime.UtcNow.AddDays(-1), IsActive = true }, 8, TestHost.Unit)));
        Assert.Null(await host.Run<ICalendarService, CalendarInfoDTO?>(s => s.GetCalendarInfoByTokenAsync(expired!.Token)));

        Assert.True(await host.Run<ICalendarService, bool>(s => s.SetActive(sub!.Id, false)));
        Assert.Null(await host.Run<ICalendarService, CalendarInfoDTO?>(s => s.GetCalendarInfoByTokenAsync(sub!.Token)));
    }
}
