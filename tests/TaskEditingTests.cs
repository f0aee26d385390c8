using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using PELVAVIOAuthService.Results;
using PELVAVIOTasksDB.Contexts;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using DordeTro.Services;

namespace DordeTro.Tests;

public class TaskEditingTests
{
    private const int Unit = TestHost.Unit, Lang = 1;

    private static TaskAgentDTO U(int id) => new() { Id = id };

    private static IFormFile File(string name)
    {
        var bytes = Encoding.UTF8.GetBytes(name);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "files", name);
    }

    private static async Task<TestHost> StartAsync()
    {
        var host = await TestHost.StartAsync();
        await host.AddUsers(7, 8, 9);
        await host.Db(db =>
        {
            db.TasksTaskProgressTranslations.AddRange(new() { ProgressTypeId = 1, LanguageId = Lang, Name = "Offen" }, new() { ProgressTypeId = 2, LanguageId = Lang, Name = "Laufend" });
            db.TasksTaskPriorityTranslations.Add(new() { PriorityTypeId = 2, LanguageId = Lang, Name = "Normal" });
            return Task.CompletedTask;
        });
        return host;
    }

    private static Task<int> Add(TestHost host, string subject, int[] agents, int[]? watchers = null, string[]? activities = null,
        List<IFormFile>? files = null, string? ticket = null, int? progress = null) =>
        Run(host, s => s.AddTask(new TaskAddDTO
        {
            Subject = subject, TaskSolutionTypeId = 1, Description = subject + " text", DueDate = DateTime.UtcNow.AddDays(2), StartedDate = DateTime.UtcNow,
            Agents = agents.Select(U).ToList(), Watchers = watchers?.Select(U).ToList(),
            Activities = activities?.Select(a => new TaskActivityDTO { Description = a }).ToList(),
            Progress = progress is int p ? new TaskProgressDTO { Id = p } : null, Priority = new TaskPriorityDTO { Id = 2 },
        }, 7, files ?? [], Unit, ticket));

    private static async Task<T> Read<T>(TestHost host, Func<ApplicationDbContext, Task<T>> read)
    {
        T value = default!;
        await host.Db(async db => value = await read(db));
        return value;
    }

    private static Task<Dictionary<int, (int Column, int Order)>> Cards(TestHost host) =>
        Read(host, db => db.TasksTaskKanbanOrders.ToDictionaryAsync(k => k.TaskId, k => (k.ProgressId, k.OrderNumber)));

    private static bool Stored(TestHost host, int taskId, string name) =>
        System.IO.File.Exists(Path.Combine(host.Configuration["DocumentStore:Root"]!, "blobs", Unit.ToString(), $"TASK-{taskId}", name));

    private static Task<T> Run<T>(TestHost host, Func<ITasksService, Task<T>> call) => host.Run(call);

    private static Task<T> Cast<T>(TestHost host, Func<TasksService, Task<T>> call) => host.Run<ITasksService, T>(s => call((TasksService)s));

    [Fact]
    public async Task AddedTaskReadsBackWithAgentsWatcherChecklistAttachmentAndCardAtColumnEnd()
    {
        await using var host = await StartAsync();
        var first = await Add(host, "First", [8]);
        var id = await Add(host, "Second", [7, 8], [9], ["a", "b", "c"], [File("plan.txt")]);

        var task = await Run(host, s => s.GetTaskById(id, Unit, Lang));
        Assert.Equal([7, 8], task.Agents!.Select(a => a.Id));
        Assert.Equal([9], task.Watchers!.Select(a => a.Id));
        Assert.Equal([("a", 0), ("b", 1), ("c", 2)], task.Activities!.Select(a => (a.Description, a.OrderIndex ?? -1)));
        Assert.Equal(("plan.txt", "TASK-" + id), (task.Attachments!.Single().Filename, task.Attachments!.Single().Folder));
        Assert.True(Stored(host, id, "plan.txt"));
        Assert.Equal(("Offen", "Normal"), (task.Progress!.Name, task.Priority!.Name));
        var cards = await Cards(host);
        Assert.Equal([(1, 0), (1, 1)], new[] { cards[first], cards[id] });

        var fromTemplate = await Run(host, s => s.AddTasksFromTemplate(
            [new TaskAddDTO { Subject = "T1", TaskSolutionTypeId = 1, Agents = [U(9)] }, new TaskAddDTO { Subject = "T2", TaskSolutionTypeId = 1, Agents = [] }], 8, Unit));
        cards = await Cards(host);
        Assert.Equal([(1, 2), (1, 3)], fromTemplate.Select(r => cards[r.Id]));

        var single = await Cast(host, s => s.AddTaskAsync(new TasksTask { Subject = "Raw", UnitId = Unit, CreatedBy = 8, TaskSolutionTypeId = 1 }));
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
        var id = await Add(host, "Read", [8, 7]);

        var found = await Run(host, s => s.GetByIdAsync(id));
        Assert.Equal(("Read", 8, "user8"), (found.Value!.Subject, found.Value.AgentId, found.Value.AgentName));
        Assert.True((await Run(host, s => s.GetByIdAsync(id + 50))).IsFailure);
        Assert.Null(await Run(host, s => s.GetTaskById(id, 2, Lang)));
        Assert.Null((await Run(host, s => s.GetTaskById(id, Unit, 5))).Progress);
    }

    [Fact]
    public async Task ListsFilterByAgentTicketProgressAndTextAndSort()
    {
        await using var host = await StartAsync();
        var alpha = await Add(host, "Alpha", [7, 8], ticket: "TCK-1");
        var beta = await Add(host, "Beta", [8], progress: 2);
        var gamma = await Add(host, "Gamma", [9]);
        await host.Db(async db =>
        {
            (await db.TasksTaskAgents.SingleAsync(a => a.TaskId == alpha && a.AgentId == 7)).IsSelf = true;
            (await db.TasksTaskAgents.SingleAsync(a => a.TaskId == beta)).IsResponsible = true;
        });
        Task<List<TaskDTO>> List(TaskFilterDTO f) => Run(host, s => s.GetTasksList(f, Unit, Lang));

        var own = Assert.Single(await Run(host, s => s.GetTasksDataSource(Unit, Lang, null, 7)));
        Assert.Equal((alpha, "Offen", false), (own.Id, own.Progress!.Name, own.IsOverdue));
        Assert.Equal([beta], (await List(new() { agentIds = [8] })).Select(t => t.Id));
        Assert.Equal([gamma], (await List(new() { subject = "amm" })).Select(t => t.Id));
        Assert.Equal([beta], (await List(new() { progressIds = [2] })).Select(t => t.Id));
        Assert.Equal([beta, alpha, gamma], (await List(new() { orderByColumn = "ProgressId", orderAsc = false })).Select(t => t.Id));

        var listed = await Cast(host, s => s.ListTasks(new ApplicationInfoDTO(), Unit, "TCK-1", 9, Lang));
        Assert.Equal([alpha, gamma], listed.Select(t => t.Id).Order());
        Assert.Equal([7, 8], listed.Single(t => t.Id == alpha).Agents!.Select(a => a.Id));
        var page = await Cast(host, s => s.ListPaginationTasks(new ApplicationInfoDTO(), Unit, new TaskFilterDTO { ticketId = "TCK-1", page = 1, limit = 1 }, Lang));
        Assert.Equal([alpha], page.Select(t => t.Id));
        var board = await Cast(host, s => s.GetKanbanOrderAsync(Unit, null, Lang, 8));
        Assert.Equal([alpha, beta], board.Select(t => t.Id).Order());

        Assert.Equal(3, await Run(host, s => s.GetTasksQueryable(Unit).CountAsync()));
        var mine = await Run(host, s => s.GetTasksForUserQueryable(8, Unit, true, null).ToListAsync());
        Assert.Equal([alpha, beta], mine.Select(t => t.Id).Order());
        Assert.Empty(await Run(host, s => s.GetTasksForUserQueryable(8, Unit, false, 9).ToListAsync()));
    }

    [Fact]
    public async Task EditReplacesFieldsLinksChecklistAndFilesAndMovesTheCard()
    {
        await using var host = await StartAsync();
        var id = await Add(host, "Old", [7, 8], [9], ["a", "b", "c"], [File("old.txt")]);
        var other = await Add(host, "Other", [7]);
        var inColumn2 = await Add(host, "Started", [7], progress: 2);
        var b = (await Run(host, s => s.GetTaskById(id, Unit, Lang))).Activities![1].Id;

        Assert.True(await Run(host, s => s.EditTask(new TaskUpdateDTO
        {
            Id = id, Subject = "New", Progress = new() { Id = 2 }, Priority = new() { Id = 3 }, Agents = [U(8), U(9)], Watchers = [],
            Activities = [new() { Id = b, Description = "b2", IsFinished = true }, new() { Description = "d" }],
        }, 7, [File("new.txt")], true, Unit)));

        var task = await Run(host, s => s.GetTaskById(id, Unit, Lang));
        Assert.Equal(("New", "Old text", "Laufend"), (task.Subject, task.Description, task.Progress!.Name));
        Assert.Equal([8, 9], task.Agents!.Select(a => a.Id));
        Assert.Empty(task.Watchers!);
        Assert.Equal([(b, "b2", true, 0), (task.Activities![1].Id, "d", false, 1)], task.Activities!.Select(a => (a.Id, a.Description, a.IsFinished, a.OrderIndex ?? -1)));
        Assert.Equal(["new.txt"], task.Attachments!.Select(a => a.Filename));
        Assert.False(Stored(host, id, "old.txt"));
        Assert.Equal(3, await Read(host, db => db.TasksTasks.Where(t => t.Id == id).Select(t => t.PriorityId).SingleAsync()));
        var cards = await Cards(host);
        Assert.Equal([(1, 0), (2, 0), (2, 1)], new[] { cards[other], cards[inColumn2], cards[id] });

        Assert.False(await Run(host, s => s.EditTask(new TaskUpdateDTO { Id = id, Subject = "X" }, 7, [], false, 2)));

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

        Assert.False(await Run(host, s => s.DeleteTask(first, 2)));
        Assert.True(await Run(host, s => s.DeleteTask(first, Unit)));
        Assert.Equal(0, await Read(host, db => db.TasksTaskAgents.CountAsync(a => a.TaskId == first)) + await Read(host, db => db.TasksTaskAttachments.CountAsync()));
        Assert.Equal(new Dictionary<int, (int, int)> { [second] = (1, 0), [third] = (1, 1) }, await Cards(host));

        Assert.True((await Cast(host, s => s.DeleteTask(second))).IsSuccess);
        Assert.True((await Cast(host, s => s.DeleteTask(second))).IsFailure);
        Assert.True((await Cast(host, s => s.DeleteTaskAsync(third))).IsSuccess);
        Assert.True((await Cast(host, s => s.DeleteTaskAsync(third))).IsFailure);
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
        async Task<int[]> Column(int column) => (await Cards(host)).Where(k => k.Value.Column == column).OrderBy(k => k.Value.Order)
            .Select((k, i) => k.Value.Order == i ? k.Key : -1).ToArray();

        Assert.True(await Move(c, 1, 1));
        Assert.Equal([a, c, b, d], await Column(1));
        Assert.True(await Move(c, 1, 2));
        Assert.Equal([a, b, c, d], await Column(1));
        Assert.True(await Move(b, 2, 0));
        Assert.Equal([a, c, d], await Column(1));
        Assert.Equal([b, e], await Column(2));
        Assert.Equal(2, await Read(host, db => db.TasksTasks.Where(t => t.Id == b).Select(t => t.ProgressId).SingleAsync()));
        Assert.True(await Move(b, 2, 0));
        Assert.Equal([b, e], await Column(2));
        Assert.False(await Move(a, 2, 0, unit: 2));
        Assert.False(await Move(a + 50, 2, 0));
    }

    [Fact]
    public async Task TickingChecklistActivitiesSetsTheTaskPercentage()
    {
        await using var host = await StartAsync();
        var id = await Add(host, "Checklist", [7], activities: ["a", "b", "c"]);
        await Add(host, "Other", [8], activities: ["x"]);
        var ids = (await Run(host, s => s.GetTaskById(id, Unit, Lang))).Activities!.Select(a => a.Id).ToArray();
        Task<bool> Tick(int activity, bool done, int unit = Unit) =>
            Run(host, s => s.UpdateFinishActivity(new UpdateFinishActivityDTO { Id = activity, IsFinished = done }, unit));
        Task<int> Percentage() => Read(host, db => db.TasksTasks.Where(t => t.Id == id).Select(t => t.PercentageProgress).SingleAsync());

        Assert.True(await Tick(ids[0], true));
        Assert.Equal(33, await Percentage());
        Assert.True(await Tick(ids[2], true));
        Assert.Equal(66, await Percentage());
        Assert.True(await Tick(ids[0], false));
        Assert.False(await Tick(ids[1], true, unit: 2));
        Assert.False(await Tick(999, true));

        Assert.True(await Cast(host, s => s.UpdateTaskActivityCheck(new UpdateFinishActivityDTO { Id = ids[1], IsFinished = true }, Unit)));
        Assert.True((await Run(host, s => s.GetTaskById(id, Unit, Lang))).Activities![1].IsFinished);
        Assert.Equal(33, await Percentage());
    }
}
