/*
 * Covers adding, reading, listing, editing, deleting and reordering tasks, plus checklist
 * progress, on a host seeded with users 7, 8 and 9. Add wraps AddTask with user 7 as creator, a
 * due date a given number of days ahead, and optional ticket and files, and returns the new id.
 * Read and Cards query the database directly; Cards maps each task to its kanban column, which is
 * the progress id, and its position within that column. Many asserts compare whole column layouts,
 * so the order of the adds in each test fixes the expected order numbers.
 */
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using PELVAVIOAuthService.Results;
using PELVAVIOTasksDB.Contexts;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;

namespace DordeTro.Tests;

public class TaskEditingTests
{
    /// <summary>
    /// Lang 1 yields display names such as Open, In progress and Normal.
    /// ReadOneTaskByIdInItsUnitOnly shows language 5 returning raw names instead.
    /// </summary>
    private const int Unit = TestHost.Unit, Lang = 1;

    private static TaskAgentDTO U(int id) => new() { Id = id };

    /// <summary>
    /// Uses the file name as the file's content. No headers are needed, since ContentType is never
    /// assigned.
    /// </summary>
    private static IFormFile File(string name)
    {
        var bytes = Encoding.UTF8.GetBytes(name);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "files", name);
    }

    private static async Task<TestHost> StartAsync()
    {
        var host = await TestHost.StartAsync();
        await host.AddUsers(7, 8, 9);
        return host;
    }

    /// <summary>
    /// Priority defaults to 2 and progress to null. A task with no progress reads back as Open and
    /// gets a card in column 1.
    /// </summary>
    private static Task<int> Add(TestHost host, string subject, int[] agents, int[]? watchers = null, string[]? activities = null,
        List<IFormFile>? files = null, string? ticket = null, int? progress = null, int priority = 2, int dueInDays = 2, int unit = Unit) =>
        Run(host, s => s.AddTask(new TaskAddDTO
        {
            Subject = subject, TaskSolutionTypeId = 1, Description = subject + " text", DueDate = DateTime.UtcNow.AddDays(dueInDays), StartedDate = DateTime.UtcNow,
            Agents = agents.Select(U).ToList(), Watchers = watchers?.Select(U).ToList(),
            Activities = activities?.Select(a => new TaskActivityDTO { Description = a }).ToList(),
            Progress = progress is int p ? new TaskProgressDTO { Id = p } : null, Priority = new TaskPriorityDTO { Id = priority },
        }, 7, files ?? [], unit, ticket));

    /// <summary>
    /// Copies the query result out of the Db callback, because Db takes a callback that returns a
    /// plain Task rather than a value.
    /// </summary>
    private static async Task<T> Read<T>(TestHost host, Func<ApplicationDbContext, Task<T>> read)
    {
        T value = default!;
        await host.Db(async db => value = await read(db));
        return value;
    }

    /// <summary>
    /// Keys are task ids. ProgressId is the column and OrderNumber the position counted from 0,
    /// which the tests expect to have no gaps.
    /// </summary>
    private static Task<Dictionary<int, (int Column, int Order)>> Cards(TestHost host) =>
        Read(host, db => db.TasksTaskKanbanOrders.ToDictionaryAsync(k => k.TaskId, k => (k.ProgressId, k.OrderNumber)));

    /// <summary>
    /// Checks the stored file itself, under the configured root at blobs/{unit}/TASK-{id}/{name},
    /// not the attachment row.
    /// </summary>
    private static bool Stored(TestHost host, int taskId, string name) =>
        System.IO.File.Exists(Path.Combine(host.Configuration["DocumentStore:Root"]!, "blobs", Unit.ToString(), $"TASK-{taskId}", name));

    private static Task<T> Run<T>(TestHost host, Func<ITasksService, Task<T>> call) => host.Run(call);

    [Fact]
    public async Task AddedTaskReadsBackWithAgentsWatcherChecklistAttachmentAndCardAtColumnEnd()
    {
        await using var host = await StartAsync();
        var first = await Add(host, "First", [8]);
        var id = await Add(host, "Second", [7, 8], [9], ["a", "b", "c"], [File("plan.txt")]);

        var task = await Run(host, s => s.GetTaskById(id, Unit, Lang));
        Assert.Equal([7, 8], task.Agents!.Select(a => a.Id));
        Assert.Equal([9], task.Watchers!.Select(a => a.Id));
        // Checklist items get OrderIndex from their position in the list: 0, 1 and 2. The -1 only
        // marks a missing index.
        Assert.Equal([("a", 0), ("b", 1), ("c", 2)], task.Activities!.Select(a => (a.Description, a.OrderIndex ?? -1)));
        Assert.Equal(("plan.txt", "TASK-" + id), (task.Attachments!.Single().Filename, task.Attachments!.Single().Folder));
        Assert.True(Stored(host, id, "plan.txt"));
        Assert.Equal(("Open", "Normal"), (task.Progress!.Name, task.Priority!.Name));
        var cards = await Cards(host);
        // Each new task joins the end of its column, so First holds order 0 in column 1 and Second
        // order 1.
        Assert.Equal([(1, 0), (1, 1)], new[] { cards[first], cards[id] });

        // Template tasks created by user 8 continue the same column at orders 2 and 3, after the
        // two earlier tasks.
        var fromTemplate = await Run(host, s => s.AddTasksFromTemplate(
            [new TaskAddDTO { Subject = "T1", TaskSolutionTypeId = 1, Agents = [U(9)] }, new TaskAddDTO { Subject = "T2", TaskSolutionTypeId = 1, Agents = [] }], 8, Unit));
        cards = await Cards(host);
        Assert.Equal([(1, 2), (1, 3)], fromTemplate.Select(r => cards[r.Id]));

        // AddTaskAsync takes an entity and returns its id. AddBatch takes entities built by
        // ToEntities with ticket TCK, user 9 and the unit, and GetTasksForTicketAsync then finds
        // both by that ticket.
        var single = await Run(host, s => s.AddTaskAsync(new TasksTask { Subject = "Raw", UnitId = Unit, CreatedBy = 8, TaskSolutionTypeId = 1 }));
        var batch = new TaskAddBatchDTO { Tasks = [new TaskAddDTO { Subject = "B1", TaskSolutionTypeId = 1 }, new TaskAddDTO { Subject = "B2", TaskSolutionTypeId = 1 }] };
        Assert.True((await Run(host, s => s.AddBatch(batch.ToEntities("TCK", 9, Unit)))).IsSuccess);
        var byTicket = await Run(host, s => s.GetTasksForTicketAsync("TCK").ToListAsync());
        Assert.Equal(["B1", "B2"], byTicket.Select(t => t.Subject).Order());
        Assert.Equal("Raw", (await Run(host, s => s.GetTaskById(single, Unit, Lang))).Subject);
    }

    [Fact]
    public async Task ReadOneTaskByIdInItsUnitOnly()
    {
        await using var host = await StartAsync();
        // The agents are given as 8 then 7, and GetByIdAsync reports agent 8 with name user8. An
        // unknown id gives a failure and another unit gives null.
        var id = await Add(host, "Read", [8, 7], progress: 2, priority: 3);

        var named = await Run(host, s => s.GetTaskById(id, Unit, Lang));
        Assert.Equal(("In progress", "High"), (named.Progress!.Name, named.Priority!.Name));
        var found = await Run(host, s => s.GetByIdAsync(id));
        Assert.Equal(("Read", 8, "user8"), (found.Value!.Subject, found.Value.AgentId, found.Value.AgentName));
        Assert.True((await Run(host, s => s.GetByIdAsync(id + 50))).IsFailure);
        Assert.Null(await Run(host, s => s.GetTaskById(id, 2, Lang)));
        // Language 5 returns untranslated names: InProgress without the space, and High.
        var untranslated = await Run(host, s => s.GetTaskById(id, Unit, 5));
        Assert.Equal(("InProgress", "High"), (untranslated.Progress!.Name, untranslated.Priority!.Name));
    }

    [Fact]
    public async Task ListsShowTheLibrarysOwnRowsFilteredByUnitAgentTicketDueDateAndText()
    {
        await using var host = await StartAsync();
        // The unit ends up with alpha, beta, gamma, delta and one batch task that has no priority.
        // Elsewhere goes to unit 2. Gamma is switched to solution type 2 and then finished by user
        // 9 with proof.txt.
        var alpha = await Add(host, "Alpha", [7, 8], activities: ["check"], files: [File("plan.txt")], ticket: "TCK-1");
        var beta = await Add(host, "Beta", [8], progress: 2, priority: 3, dueInDays: 10);
        var gamma = await Add(host, "Gamma", [8, 9], dueInDays: 30);
        var delta = await Add(host, "Delta", [7]);
        await Add(host, "Elsewhere", [8], unit: 2);
        await Run(host, s => s.AddBatch(new TaskAddBatchDTO { Tasks = [new TaskAddDTO { Subject = "Batch", TaskSolutionTypeId = 1 }] }.ToEntities(7, Unit)));
        await Run(host, s => s.EditTask(new TaskUpdateDTO { Id = gamma, TaskSolutionTypeId = 2 }, 7, [], false, Unit));
        Assert.True((await Run(host, s => s.FinishTaskAsync(gamma, [File("proof.txt")], Unit, 9))).IsSuccess);
        Task<List<TaskDTO>> List(TaskFilterDTO f) => Run(host, s => s.GetTasksList(f, Unit, Lang));

        // For agent 8 the data source lists alpha and beta but not the finished gamma. With ticket
        // TCK-1 it lists only alpha.
        var open = await Run(host, s => s.GetTasksDataSource(Unit, Lang, null, 8));
        Assert.Equal([alpha, beta], open.Select(t => t.Id).Order());
        Assert.Equal(["plan.txt"], open.Single(t => t.Id == alpha).Attachments!.Select(a => a.Filename));
        Assert.Equal([alpha], (await Run(host, s => s.GetTasksDataSource(Unit, Lang, "TCK-1", null))).Select(t => t.Id));

        // The list for agent 8 does include finished gamma. A due window of 5 to 20 days keeps
        // only beta at 10 days, subject is a substring match so amm finds Gamma, and progress 2
        // selects beta.
        Assert.Equal([alpha, beta, gamma], (await List(new() { agentIds = [8] })).Select(t => t.Id).Order());
        Assert.Equal([beta], (await List(new() { agentIds = [8], fromDueDate = DateTime.UtcNow.AddDays(5), toDueDate = DateTime.UtcNow.AddDays(20) })).Select(t => t.Id));
        Assert.Equal([gamma], (await List(new() { subject = "amm" })).Select(t => t.Id));
        Assert.Equal([beta], (await List(new() { progressIds = [2] })).Select(t => t.Id));
        // Ascending by PriorityId, the batch task with no priority comes first. Alpha, gamma and
        // delta with the default 2 follow, and beta with 3 comes last.
        var byPriority = await List(new() { orderByColumn = "PriorityId", orderAsc = true });
        Assert.Equal(new int?[] { null, 2, 2, 2, 3 }, byPriority.Select(t => t.Priority?.Id));
        // Gamma's proof file counts as a solution attachment, not a task attachment.
        var solved = byPriority.Single(t => t.Id == gamma);
        Assert.Equal((0, "proof.txt"), (solved.Attachments!.Count, solved.Solution!.Attachments!.Single().Filename));

        // The board shows gamma with its solution file and the solution type name TaskAttachment.
        // Delta drops from order 2 to 1 once gamma leaves column 1 on finishing, while beta holds
        // order 0 in column 2.
        var board = await Run(host, s => s.GetKanbanOrderAsync(Unit, null, Lang, null));
        var card = board.Single(t => t.Id == gamma);
        Assert.Equal((0, solved.Solution.Attachments[0].Id, "TaskAttachment"), (card.Attachments!.Count, card.Solution!.Attachments!.Single().Id, card.TaskSolutionType.Name));
        Assert.Equal([0, 1, 0], new[] { alpha, delta, beta }.Select(id => board.Single(t => t.Id == id).KanbanOrder));

        // With ticket TCK-1 and user 9, ListTasks returns alpha, which carries the ticket, and
        // gamma, which lists 9 as an agent. Agents keep the order they were given.
        var listed = await Run(host, s => s.ListTasks(new ApplicationInfoDTO(), Unit, "TCK-1", 9, Lang));
        Assert.Equal([alpha, gamma], listed.Select(t => t.Id).Order());
        Assert.Equal([7, 8], listed.Single(t => t.Id == alpha).Agents!.Select(a => a.Id));
        Assert.Equal(["check"], listed.Single(t => t.Id == alpha).Activities!.Select(a => a.ct));
        Assert.Equal(["proof.txt"], listed.Single(t => t.Id == gamma).Solution!.Attachments!.Select(a => a.Filename));
        // With no user and language 5, only alpha matches, and it still shows Open and Normal.
        Assert.Equal(("Open", "Normal"), (await Run(host, s => s.ListTasks(new ApplicationInfoDTO(), Unit, "TCK-1", null, 5))).Select(t => (t.Progress!.Name, t.Priority!.Name)).Single());
        // Page 1 with a limit of 1 over the TCK-1 results gives alpha alone.
        var page = await Run(host, s => s.ListPaginationTasks(new ApplicationInfoDTO(), Unit, new TaskFilterDTO { ticketId = "TCK-1", page = 1, limit = 1 }, Lang));
        Assert.Equal([alpha], page.Select(t => t.Id));

        // The unit holds five tasks: the four added here plus the batch task.
        Assert.Equal(5, await Run(host, s => s.GetTasksQueryable(Unit).CountAsync()));
        // For user 8 with the flag true, alpha and beta come back and finished gamma does not.
        // With the flag false and user 9 the result is empty.
        var mine = await Run(host, s => s.GetTasksForUserQueryable(8, Unit, true, null).ToListAsync());
        Assert.Equal([alpha, beta], mine.Select(t => t.Id).Order());
        Assert.Empty(await Run(host, s => s.GetTasksForUserQueryable(8, Unit, false, 9).ToListAsync()));

        // Six files are attached, then the earliest attachment row is marked Deleted directly.
        // ListTasks leaves that one out and returns the other five.
        var many = await Add(host, "Many", [9], files: [.. Enumerable.Range(1, 6).Select(i => File($"f{i}.txt"))], ticket: "TCK-2");
        await host.Db(async db => (await db.TasksTaskAttachments.Where(a => a.TaskId == many).OrderBy(a => a.Id).FirstAsync()).Deleted = true);
        var live = (await Run(host, s => s.ListTasks(new ApplicationInfoDTO(), Unit, "TCK-2", null, Lang))).Single().Attachments!;
        Assert.Equal(["f2.txt", "f3.txt", "f4.txt", "f5.txt", "f6.txt"], live.Select(a => a.Filename).Order());
    }

    [Fact]
    public async Task EditReplacesFieldsLinksChecklistAndFilesAndMovesTheCard()
    {
        await using var host = await StartAsync();
        var id = await Add(host, "Old", [7, 8], [9], ["a", "b", "c"], [File("old.txt")]);
        var other = await Add(host, "Other", [7]);
        var inColumn2 = await Add(host, "Started", [7], progress: 2);
        // Index 1 is b, the second checklist item, whose id the edit keeps.
        var b = (await Run(host, s => s.GetTaskById(id, Unit, Lang))).Activities![1].Id;

        // Description is not sent and stays Old text. Agents become 8 and 9, watchers are cleared,
        // a and c are dropped, b is renamed and ticked, and d is added. With the fourth argument
        // true, new.txt replaces old.txt and the old file leaves storage.
        Assert.True(await Run(host, s => s.EditTask(new TaskUpdateDTO
        {
            Id = id, Subject = "New", Progress = new() { Id = 2 }, Priority = new() { Id = 3 }, Agents = [U(8), U(9)], Watchers = [],
            Activities = [new() { Id = b, Description = "b2", IsFinished = true }, new() { Description = "d" }],
        }, 7, [File("new.txt")], true, Unit)));

        var task = await Run(host, s => s.GetTaskById(id, Unit, Lang));
        Assert.Equal(("New", "Old text", "In progress"), (task.Subject, task.Description, task.Progress!.Name));
        Assert.Equal([8, 9], task.Agents!.Select(a => a.Id));
        Assert.Empty(task.Watchers!);
        // Kept and new activities are renumbered from 0, so b2 takes index 0 and d index 1.
        Assert.Equal([(b, "b2", true, 0), (task.Activities![1].Id, "d", false, 1)], task.Activities!.Select(a => (a.Id, a.Description, a.IsFinished, a.OrderIndex ?? -1)));
        Assert.Equal(["new.txt"], task.Attachments!.Select(a => a.Filename));
        Assert.False(Stored(host, id, "old.txt"));
        Assert.Equal(3, await Read(host, db => db.TasksTasks.Where(t => t.Id == id).Select(t => t.PriorityId).SingleAsync()));
        var cards = await Cards(host);
        // Moving to progress 2 also moves the card. Started sat alone at order 0 in column 2, so
        // the edited task goes to order 1 after it, and Other closes the gap to order 0 in column
        // 1.
        Assert.Equal([(1, 0), (2, 0), (2, 1)], new[] { cards[other], cards[inColumn2], cards[id] });

        // An edit with a different unit is refused.
        Assert.False(await Run(host, s => s.EditTask(new TaskUpdateDTO { Id = id, Subject = "X" }, 7, [], false, 2)));

        // Each reset clears its date to null. A reset with another unit returns false.
        Assert.True(await Run(host, s => s.ResetTaskStartDate(id, Unit)));
        Assert.True(await Run(host, s => s.ResetTaskDueDate(id, Unit)));
        task = await Run(host, s => s.GetTaskById(id, Unit, Lang));
        Assert.Equal((null, null), (task.StartedDate, task.DueDate));
        Assert.False(await Run(host, s => s.ResetTaskStartDate(other, 2)));
    }

    [Fact]
    public async Task DeleteRemovesTheTaskWithItsRowsAndClosesTheColumnGap()
    {
        await using var host = await StartAsync();
        var first = await Add(host, "First", [7, 8], [9], ["a"], [File("f.txt")]);
        var second = await Add(host, "Second", [7]);
        var third = await Add(host, "Third", [8]);

        // A wrong unit returns false. The right unit removes the task together with its agent rows
        // and its attachment rows.
        Assert.False(await Run(host, s => s.DeleteTask(first, 2)));
        Assert.True(await Run(host, s => s.DeleteTask(first, Unit)));
        // Adds first's agent rows to every attachment row. The sum must be 0, because only first
        // had an attachment.
        Assert.Equal(0, await Read(host, db => db.TasksTaskAgents.CountAsync(a => a.TaskId == first)) + await Read(host, db => db.TasksTaskAttachments.CountAsync()));
        // Second and third move up to orders 0 and 1 once first leaves column 1.
        Assert.Equal(new Dictionary<int, (int, int)> { [second] = (1, 0), [third] = (1, 1) }, await Cards(host));

        // The overloads without a unit return Results: success the first time, failure once the
        // task is gone. Afterwards no tasks or cards remain.
        Assert.True((await Run(host, s => s.DeleteTask(second))).IsSuccess);
        Assert.True((await Run(host, s => s.DeleteTask(second))).IsFailure);
        Assert.True((await Run(host, s => s.DeleteTaskAsync(third))).IsSuccess);
        Assert.True((await Run(host, s => s.DeleteTaskAsync(third))).IsFailure);
        Assert.Equal(0, await Read(host, db => db.TasksTasks.CountAsync()));
        Assert.Empty(await Cards(host));
    }

    [Fact]
    public async Task CardsMovedWithinAndAcrossColumnsStayNumberedFromZero()
    {
        await using var host = await StartAsync();
        int a = await Add(host, "A", [7]), b = await Add(host, "B", [7]), c = await Add(host, "C", [8]), d = await Add(host, "D", [8]);
        var e = await Add(host, "E", [9], progress: 2);
        Task<bool> Move(int task, int column, int order, int unit = Unit) =>
            Run(host, s => s.UpdateKanbanOrder(new TaskKanbanOrderDTO { TaskId = task, ProgressId = column, OrderNumber = order }, unit));
        // Returns task ids in order and puts -1 wherever an order number differs from its index,
        // so any gap or duplicate breaks the comparison.
        async Task<int[]> Column(int column) => (await Cards(host)).Where(k => k.Value.Column == column).OrderBy(k => k.Value.Order)
            .Select((k, i) => k.Value.Order == i ? k.Key : -1).ToArray();

        // Column 1 starts as a, b, c, d at orders 0 to 3, and column 2 holds e. Moving c to 1
        // shifts b down to 2.
        Assert.True(await Move(c, 1, 1));
        Assert.Equal([a, c, b, d], await Column(1));
        // Moving c to 2 within the column puts it back after b.
        Assert.True(await Move(c, 1, 2));
        Assert.Equal([a, b, c, d], await Column(1));
        // Moving b to column 2 at 0 closes its gap in column 1, pushes e to 1, and sets b's
        // ProgressId to 2.
        Assert.True(await Move(b, 2, 0));
        Assert.Equal([a, c, d], await Column(1));
        Assert.Equal([b, e], await Column(2));
        Assert.Equal(2, await Read(host, db => db.TasksTasks.Where(t => t.Id == b).Select(t => t.ProgressId).SingleAsync()));
        // Moving a card to its current place leaves the column unchanged.
        Assert.True(await Move(b, 2, 0));
        Assert.Equal([b, e], await Column(2));
        // A wrong unit and an unknown task are both refused.
        Assert.False(await Move(a, 2, 0, unit: 2));
        Assert.False(await Move(a + 50, 2, 0));
    }

    [Fact]
    public async Task EachUnitsColumnsStayNumberedFromZeroAfterAddingFinishingAndDeleting()
    {
        await using var host = await StartAsync();
        // The adds alternate between units: the test unit gets a, b, c and d, and unit 2 gets x, y
        // and z. Orders are counted separately per unit within each column.
        int a = await Add(host, "A", [7]), x = await Add(host, "X", [7], unit: 2), b = await Add(host, "B", [7]), y = await Add(host, "Y", [7], unit: 2);
        int c = await Add(host, "C", [7]), z = await Add(host, "Z", [7], unit: 2), d = await Add(host, "D", [7]);

        // Finishing puts a and x each at 0 in column 3. Deleting y and b closes their gaps,
        // leaving c, d and z, and the new w lands after z at order 1.
        Assert.True((await Run(host, s => s.FinishTaskAsync(x))).IsSuccess);
        Assert.True((await Run(host, s => s.FinishTaskAsync(a))).IsSuccess);
        Assert.True(await Run(host, s => s.DeleteTask(y, 2)));
        Assert.True(await Run(host, s => s.DeleteTask(b, Unit)));
        var w = await Add(host, "W", [7], unit: 2);

        Assert.Equal(new Dictionary<int, (int, int)> { [a] = (3, 0), [c] = (1, 0), [d] = (1, 1), [x] = (3, 0), [z] = (1, 0), [w] = (1, 1) }, await Cards(host));
    }

    [Fact]
    public async Task TickingChecklistActivitiesSetsTheTaskPercentage()
    {
        await using var host = await StartAsync();
        var id = await Add(host, "Checklist", [7], activities: ["a", "b", "c"]);
        // A second task with its own checklist shows that only this task's items count toward its
        // percentage.
        await Add(host, "Other", [8], activities: ["x"]);
        var ids = (await Run(host, s => s.GetTaskById(id, Unit, Lang))).Activities!.Select(a => a.Id).ToArray();
        Task<bool> Tick(int activity, bool done, int unit = Unit) =>
            Run(host, s => s.UpdateFinishActivity(new UpdateFinishActivityDTO { Id = activity, IsFinished = done }, unit));
        Task<int> Percentage() => Read(host, db => db.TasksTasks.Where(t => t.Id == id).Select(t => t.PercentageProgress).SingleAsync());

        // The percentage is the ticked share times 100, truncated: one of three gives 33 and two
        // of three give 66, not 67.
        Assert.True(await Tick(ids[0], true));
        Assert.Equal(33, await Percentage());
        Assert.True(await Tick(ids[2], true));
        Assert.Equal(66, await Percentage());
        // Unticking the first item leaves one of three ticked. A wrong unit and an unknown
        // activity id are refused.
        Assert.True(await Tick(ids[0], false));
        Assert.False(await Tick(ids[1], true, unit: 2));
        Assert.False(await Tick(999, true));

        // UpdateTaskActivityCheck ticks item 1, so two of three are finished again, yet the stored
        // percentage stays at the 33 left by the earlier untick.
        Assert.True(await Run(host, s => s.UpdateTaskActivityCheck(new UpdateFinishActivityDTO { Id = ids[1], IsFinished = true }, Unit)));
        Assert.True((await Run(host, s => s.GetTaskById(id, Unit, Lang))).Activities![1].IsFinished);
        Assert.Equal(33, await Percentage());
    }
}
