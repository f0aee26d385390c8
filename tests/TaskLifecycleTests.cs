/*
 * Runs the task service end to end against a fresh TestHost per test: each test seeds users and
 * tasks, calls ITasksService through host.Run, and checks the stored rows by reading them back
 * through host.Db. Most tasks are created with NewTask, which goes through AddTask in unit U, so
 * later calls see the same data the service wrote. The tests cover finishing with each kind of
 * solution, reopening, translated reference lists, per-user counts, dashboard figures, and
 * removing a task from a project.
 */
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PELVAVIOAuthService.Results;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.DTOs.Common.Dashboard;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using PELVAVIODocumentManagementSystem_Backend;

namespace DordeTro.Tests;

public class TaskLifecycleTests
{
    /// <summary>
    /// Default unit for created tasks and service calls; tests pass other units only to check that
    /// results are filtered by unit.
    /// </summary>
    private const int U = TestHost.Unit;
    /// <summary>
    /// Error code that a second finish returns, whatever the overload, and that UpdateTaskProgress
    /// returns on a finished task.
    /// </summary>
    private const string Finished = "Task.AlreadyFinished";

    /// <summary>
    /// Creates a task through AddTask with solution type 1, one agent entry per id and one activity
    /// per step description, all in unit U, and returns the new task's id.
    /// </summary>
    private static Task<int> NewTask(TestHost host, int creator, int[] agents, params string[] steps) =>
        Svc(host, s => s.AddTask(new TaskAddDTO
        {
            Subject = "Task",
            TaskSolutionTypeId = 1,
            Agents = agents.Select(a => new TaskAgentDTO { Id = a }).ToList(),
            Activities = steps.Select(d => new TaskActivityDTO { Description = d }).ToList(),
        }, creator, [], U, null));

    /// <summary>
    /// Lets the host resolve ITasksService and run one call on it, so every call uses the service
    /// as the host builds it.
    /// </summary>
    private static Task<T> Svc<T>(TestHost host, Func<ITasksService, Task<T>> call) => host.Run(call);

    private static async Task<TasksTask> Load(TestHost host, int id)
    {
        // host.Db takes a callback, so the loaded entity is passed out through this local; null!
        // only satisfies the compiler until the callback assigns it.
        TasksTask t = null!;
        // AsNoTracking with the three includes reads activities, kanban orders and the solution
        // value in one query; SingleAsync throws if the id does not exist.
        await host.Db(async db => t = await db.TasksTasks.AsNoTracking().Include(t => t.TasksTaskActivities)
            .Include(t => t.TasksTaskKanbanOrders).Include(t => t.TasksTaskSolutionValue).SingleAsync(t => t.Id == id));
        return t;
    }

    /// <summary>
    /// The FormFile.ContentType setter writes into Headers, so Headers has to be set first or the
    /// initializer throws; the form field is named file and the upload sig.txt.
    /// </summary>
    private static IFormFile File(string text) =>
        new FormFile(new MemoryStream(Encoding.UTF8.GetBytes(text)), 0, text.Length, "file", "sig.txt") { Headers = new HeaderDictionary(), ContentType = "text/plain" };

    /// <summary>
    /// Finishes four tasks, with no solution, a number, text and a file, then checks what each one
    /// stored and that a second finish is refused.
    /// </summary>
    [Fact]
    public async Task FinishingClosesTaskTicksActivitiesMovesCardAndStoresSolutionOnce()
    {
        await using var host = await TestHost.StartAsync();
        await host.AddUsers(1, 2);
        var plain = await NewTask(host, 1, [2], "a", "b");
        var num = await NewTask(host, 1, [2]);
        var text = await NewTask(host, 2, [1]);
        var file = await NewTask(host, 2, [1]);

        Assert.True((await Svc(host, s => s.FinishTaskAsync(plain))).IsSuccess);
        Assert.True((await Svc(host, s => s.FinishTaskAsync(num, 4.5))).IsSuccess);
        Assert.True((await Svc(host, s => s.FinishTaskAsync(text, "done it"))).IsSuccess);
        Assert.True((await Svc(host, s => s.FinishTaskAsync(file, [File("signed")], U, 2))).IsSuccess);

        // The plain task must end finished at progress 3, which the reference list test shows as
        // the Done entry, with both of its activities ticked and its one kanban card on the same
        // progress.
        var t = await Load(host, plain);
        Assert.Equal((true, 3), (t.IsFinished, t.ProgressId));
        Assert.All(t.TasksTaskActivities, a => Assert.True(a.IsFinished));
        Assert.Equal(3, Assert.Single(t.TasksTaskKanbanOrders).ProgressId);
        Assert.Equal(4.5, (await Load(host, num)).TasksTaskSolutionValue!.NumberValue);
        Assert.Equal("done it", (await Load(host, text)).TasksTaskSolutionValue!.StringValue);
        var f = await Load(host, file);
        // The uploaded text is read back from disk through the FileId stored in the solution
        // value, so the bytes round-trip unchanged.
        Assert.Equal("signed", Encoding.UTF8.GetString(host.Services.GetRequiredService<DiskDocumentService>().ReadFile(f.TasksTaskSolutionValue!.FileId!.Value)!));
        // The file task was finished fourth, and its single card is expected at order number 3.
        Assert.Equal(3, f.TasksTaskKanbanOrders.Single().OrderNumber);

        // Both the text task and the plain task are refused a second finish, even though the
        // second attempt uses a different solution type than the first.
        Assert.Equal(Finished, (await Svc(host, s => s.FinishTaskAsync(text, "twice"))).Error.Code);
        Assert.Equal(Finished, (await Svc(host, s => s.FinishTaskAsync(plain, 1))).Error.Code);
        Assert.Equal(Finished, (await Svc(host, s => s.UpdateTaskProgress(file, [File("x")], U, 2))).Error.Code);
        // An id that was never created fails with Task.NotFound instead.
        Assert.Equal("Task.NotFound", (await Svc(host, s => s.FinishTaskAsync(999))).Error.Code);
    }

    /// <summary>
    /// A file finish with an empty file list throws and leaves the task untouched: still unfinished
    /// at progress 1, with no solution, and with its activity open. FinishAllActivities then ticks
    /// the activities and returns true.
    /// </summary>
    [Fact]
    public async Task FileFinishWithoutFilesFailsAndLeavesTaskOpen()
    {
        await using var host = await TestHost.StartAsync();
        await host.AddUsers(1);
        var id = await NewTask(host, 1, [1], "step");

        await Assert.ThrowsAnyAsync<Exception>(() => Svc(host, s => s.FinishTaskAsync(id, [], U, 1)));

        var t = await Load(host, id);
        Assert.Equal((false, 1, null), (t.IsFinished, t.ProgressId, t.TasksTaskSolutionValue));
        Assert.All(t.TasksTaskActivities, a => Assert.False(a.IsFinished));
        Assert.True(await Svc(host, s => s.FinishAllActivities(id)));
        Assert.All((await Load(host, id)).TasksTaskActivities, a => Assert.True(a.IsFinished));
    }

    [Fact]
    public async Task ReopenedTaskIsOpenWithoutSolutionAndCanBeFinishedAgain()
    {
        await using var host = await TestHost.StartAsync();
        await host.AddUsers(1, 2);
        var a = await NewTask(host, 1, [2]);
        var b = await NewTask(host, 2, [1]);
        await Svc(host, s => s.FinishTaskAsync(a, "first"));
        await Svc(host, s => s.FinishTaskAsync(b, 2.0));

        // Reopening a must clear IsFinished, FinishedAt and the stored solution, and must keep its
        // one kanban card on the same progress as the task.
        Assert.True(await Svc(host, s => s.ReopenTaskAsync(a, U)));
        // SetTaskAsFinished with 1 as the last argument leaves b at ProgressId 1, as checked
        // below.
        Assert.True(await Svc(host, s => s.SetTaskAsFinished(b, U, 1)));

        var t = await Load(host, a);
        Assert.Equal((false, null, null), (t.IsFinished, t.FinishedAt, t.TasksTaskSolutionValue));
        Assert.Equal(t.ProgressId, Assert.Single(t.TasksTaskKanbanOrders).ProgressId);
        Assert.Equal(1, (await Load(host, b)).ProgressId);

        // The reopened task finishes again, and the new text replaces the first solution.
        Assert.True((await Svc(host, s => s.FinishTaskAsync(a, "second"))).IsSuccess);
        Assert.Equal("second", (await Load(host, a)).TasksTaskSolutionValue!.StringValue);

        // Reopen returns false for b after it was moved to progress 1, and for a, which is
        // finished again, when unit 2 is passed instead of U. SetTaskAsFinished returns false for
        // an unknown id.
        Assert.False(await Svc(host, s => s.ReopenTaskAsync(b, U)));
        Assert.False(await Svc(host, s => s.ReopenTaskAsync(a, 2)));
        Assert.False(await Svc(host, s => s.SetTaskAsFinished(999, U, null)));
    }

    /// <summary>
    /// Seeds German as language 2 with names only for progress 1, priority 3 and solution type 1,
    /// and moves user 3 into unit 2. Entries without a German row keep their untranslated names, as
    /// TaskAttachment, InProgress and Low show.
    /// </summary>
    [Fact]
    public async Task ReferenceListsAreTranslatedAndFilteredByUnit()
    {
        await using var host = await TestHost.StartAsync();
        await host.AddUsers(1, 2, 3);
        await host.Db(db =>
        {
            db.UsersViews.Single(u => u.Id == 3).UnitId = 2;
            db.LanguagesViews.Add(new LanguagesView { Id = 2, Code = "de" });
            db.TasksTaskProgressTranslations.Add(new TasksTaskProgressTranslation { ProgressTypeId = 1, LanguageId = 2, Name = "Offen" });
            db.TasksTaskPriorityTranslations.Add(new TasksTaskPriorityTranslation { PriorityTypeId = 3, LanguageId = 2, Name = "Hoch" });
            db.TasksTaskSolutionTypeTrs.Add(new TasksTaskSolutionTypeTr { TaskSolutionTypeId = 1, LanguageId = 2, Name = "Datei" });
            return Task.CompletedTask;
        });

        // A known code maps to its id, and an unknown code such as xx maps to 1.
        Assert.Equal(2, await Svc(host, s => s.GetLanguageId("de")));
        Assert.Equal(1, await Svc(host, s => s.GetLanguageId("xx")));
        var types = await Svc(host, s => s.GetSolutionTypesAsync(2));
        Assert.Equal(["Datei", "TaskAttachment"], types.OrderBy(t => t.Id).Select(t => t.Name));

        // The full progress list has ids 0 to 4, the form list only 1 and 2, and
        // GetTaskProgressesAsync leaves out 3, the Done entry.
        Assert.Equal([0, 1, 2, 3, 4], (await Svc(host, s => s.GetTasksProgresses(U, 2))).Select(p => p.Id).Order());
        Assert.Equal([1, 2], (await Svc(host, s => s.GetTasksProgressesForForm(U, 2))).Select(p => p.Id).Order());
        Assert.Equal(["Unknown", "Offen", "InProgress", "Done", "Pending"], (await Svc(host, s => s.GetProgresssList(U, 2))).OrderBy(p => p.Id).Select(p => p.Name));
        Assert.Equal(["Unknown", "Offen", "InProgress", "Pending"], (await Svc(host, s => s.GetTaskProgressesAsync(U, 2))).OrderBy(p => p.Id).Select(p => p.Name));

        // Priorities exist per unit: unit U has ids 1 to 3, and unit 2 has none.
        Assert.Equal([1, 2, 3], (await Svc(host, s => s.GetTasksPriorities(U, 1))).Select(p => p.Id).Order());
        Assert.Empty(await Svc(host, s => s.GetTasksPriorities(2, 1)));
        var priorities = await Svc(host, s => s.GetPriorityList(U, 2));
        Assert.Equal(["Low", "Normal", "Hoch"], priorities.OrderBy(p => p.Id).Select(p => p.Name));

        // User 3 now sits in unit 2, so only users 1 and 2 come back for U. GetAgentsByIds takes
        // string ids and drops 3 for its unit and 9 as unknown.
        Assert.Equal([1, 2], (await Svc(host, s => s.GetTaskUsers(U))).Select(u => u.Id).Order());
        var agents = await Svc(host, s => s.GetAgentsByIds(["2", "3", "9"], U));
        Assert.Equal("user2", Assert.Single(agents).userName);
    }

    [Fact]
    public async Task TaskCountsPerUserFollowAgentsCreatorsAndHandOvers()
    {
        await using var host = await TestHost.StartAsync();
        await host.AddUsers(1, 2, 3);
        var t1 = await NewTask(host, 1, [2]);
        var t2 = await NewTask(host, 1, [2, 3]);
        var t3 = await NewTask(host, 3, [2]);
        var t4 = await NewTask(host, 1, [2]);
        await Svc(host, s => s.FinishTaskAsync(t4));
        await host.Db(db =>
        {
            // Each tuple is task, person and link type: user 1 gets type 1 on t1, t2 and t4 and
            // type 2 on t3, and user 3 gets type 1 on t3.
            foreach (var (task, person, type) in new[] { (t1, 1, 1), (t2, 1, 1), (t4, 1, 1), (t3, 3, 1), (t3, 1, 2) })
            {
                db.Add(new TasksUserTask { TaskId = task, PersonId = person, UserTaskTypeId = type });
            }
            // Hand-over rows hold user ids wrapped as _id_. By the counts asserted below,
            // ProgressType 0 counts as not started, 1 as on progress and 3 as done.
            db.TasksTaskProgresses.AddRange(
                new TasksTaskProgress { Id = 10, FromUserId = "_1_", ToUserId = "_2_", ProgressType = 0 },
                new TasksTaskProgress { Id = 11, FromUserId = "_1_", ToUserId = "_2_", ProgressType = 3 },
                new TasksTaskProgress { Id = 12, FromUserId = "_1_", ToUserId = "_3_", ProgressType = 1 },
                new TasksTaskProgress { Id = 13, FromUserId = "_2_", ToUserId = "_3_", ProgressType = 1 });
            return Task.CompletedTask;
        });

        // User 1 has link rows on four tasks (t1, t2, t4, t3), so the count is 4. User 2 is an
        // agent on all four tasks, finished t4 included.
        Assert.Equal(4, (await Svc(host, s => s.GetCurrentUserTasksCount(1, U))).Value);
        Assert.Equal(4, await Svc(host, s => s.CountTasksByAgent(2, U)));
        Assert.Equal(3, (await Svc(host, s => s.CreateTask(new CreateTaskDto(), 2, U))).Value);
        Assert.Equal("User.NotFound", (await Svc(host, s => s.CreateTask(new CreateTaskDto(), 99, U))).Error.Code);

        // User 1 created t1, t2 and t4, which gives 3 in total: 2 open and t4 done.
        var mine = Assert.Single(await Svc(host, s => s.GetUserTasksGroupedByCreatorAsync(1, U)));
        Assert.Equal((1, 3, 2, 1), (mine.UserId, mine.TotalTasksCount, mine.InProgressTasksCount, mine.DoneTasksCount));

        // Rows sent from _1_ give the targets 2 and 3. User 2 received row 10 (type 0) and row 11
        // (type 3). Row 13 comes from user 2, so user 3 is left with row 12 as its one on-progress
        // task.
        var handed = await Svc(host, s => s.GetUsersTasksCountsAsync(1, U));
        Assert.Equal([2, 3], handed.Select(h => h.Id).Order());
        var to2 = handed.Single(h => h.Id == 2);
        Assert.Equal((2, 1, 1, 0), (to2.CountTaskMe, to2.CountTaskOfMeNotStarted, to2.CountTaskOfMeDone, to2.CountTaskOfMeOnProgress));
        Assert.Equal(1, handed.Single(h => h.Id == 3).CountTaskOfMeOnProgress);

        // User 2 is an agent on three tasks from creator 1, yet the count is 2, so finished t4 is
        // left out. t3 gives creator 3 a count of 1.
        var byCreator = await Svc(host, s => s.GetTaskCountsInvolvedAgentsByUserAsync(2, U));
        Assert.Equal([(1, 2), (3, 1)], byCreator.Select(c => (c.CreatedById, c.Count)));
    }

    [Fact]
    public async Task DashboardFiguresAgreeWithTasksSpreadOverMonths()
    {
        await using var host = await TestHost.StartAsync();
        await host.AddUsers(1, 2);
        // Five tasks are created across December 2023, January 2024 and March 2024. The range
        // below, 1 January to 1 April 2024, holds the first four.
        DateTime[] created = [new(2024, 1, 10), new(2024, 1, 20), new(2024, 3, 5), new(2024, 3, 6), new(2023, 12, 20)];
        int[] creators = [1, 1, 1, 2, 2];
        // Task 1 is due 30 days from now, and every other task is due seven days after it was
        // created. So tasks 0 and 3 are past due and still open, while task 2 is finished below.
        var tasks = created.Select((c, i) => new TasksTask { Subject = "Task", UnitId = U, CreatedBy = creators[i], TaskSolutionTypeId = 1, ProgressId = 1,
            CreatedAt = c, DueDate = i == 1 ? DateTime.UtcNow.AddDays(30) : c.AddDays(7) }).ToList();
        await Svc(host, s => s.AddBatch(tasks));
        // tasks[2].Id is read after AddBatch, so the batch call must have saved the entities and
        // filled in their generated ids.
        await Svc(host, s => s.FinishTaskAsync(tasks[2].Id));

        var from = new DateTime(2024, 1, 1);
        var to = new DateTime(2024, 4, 1);
        // Worked figures: 4 tasks in range, 1 finished (task 2), 2 overdue (tasks 0 and 3) and 3
        // in progress (tasks 0, 1 and 3).
        Assert.Equal(4, await Svc(host, s => s.DashboardNumberOfTasks(from, to, U)));
        Assert.Equal(1, await Svc(host, s => s.DashboardNumberOfFinishedTasks(from, to, U)));
        Assert.Equal(2, await Svc(host, s => s.DashboardNumberOfOverdueTasks(from, to, U)));
        Assert.Equal(3, await Svc(host, s => s.DashboardNumberOfInProgressTasks(from, to, U)));

        // The month list holds only months that have tasks. The unit-year list fills February with
        // zero and uses yyyy-MM keys.
        var months = await Svc(host, s => s.DashboardGetTasksByMonthAsync(from, to, U));
        Assert.Equal([new("January 2024", 2), new("March 2024", 2)], months);
        var year = await Svc(host, s => s.GetUnitYearTasksCountAsync(U, from, new DateTime(2024, 3, 31)));
        Assert.Equal([new("2024-01", 2), new("2024-02", 0), new("2024-03", 2)], year!);

        // The three in-range tasks created by user 1 all count for user1, and user 2's task 3 does
        // not appear in this list.
        var perAgent = await Svc(host, s => s.DashboardTasksPerAgent(from, to, U, 1));
        Assert.Equal([new NameWithCountDto("user1", 3)], perAgent);
        // Overdue task 0 belongs to user1 and overdue task 3 to user2.
        var overdue = await Svc(host, s => s.DashboardOverdueTasksPerAgent(from, to, U));
        Assert.Equal([new("user1", 1), new("user2", 1)], overdue.OrderBy(o => o.Name));

        // Grouping by progress gives a count of 2, not 3, at progress 1, plus the finished task at
        // progress 3, each paired with its seeded name.
        var byProgress = await Svc(host, s => s.GetNameWithCountGroupBy(from, to, U));
        Assert.Equal([(1, "مفتوحة", 2), (3, "منجزة", 1)], byProgress.Select(g => (g.ProgressId, g.Name, g.Count)));
    }

    /// <summary>
    /// Removing a task from its project clears ProjectId, keeps the task, and logs exactly one
    /// activity with code 5.4. Removing an unknown id also reports success.
    /// </summary>
    [Fact]
    public async Task RemovingTaskFromProjectKeepsTaskAndLogsTheMove()
    {
        await using var host = await TestHost.StartAsync();
        await host.AddUsers(1);
        var id = await NewTask(host, 1, [1]);
        // ProjectId is written straight into the store so that the task starts inside project 5.
        await host.Db(async db => (await db.TasksTasks.SingleAsync(t => t.Id == id)).ProjectId = 5);

        Assert.True((await Svc(host, s => s.removeTask(id))).IsSuccess);
        Assert.True((await Svc(host, s => s.removeTask(999))).IsSuccess);

        var t = await Load(host, id);
        Assert.Null(t.ProjectId);
        Assert.Equal("5.4", Assert.Single(t.TasksTaskActivities).ActivityDescriptionCode);
    }
}
