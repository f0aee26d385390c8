/*
 * Covers the task template service. Single templates are added, read with a translated solution
 * type name, listed per unit, updated and deleted. Template collections are created, edited into a
 * new list of templates, and deleted along with their templates. Each test starts its own
 * TestHost, calls ITaskTemplateService through host.Run, and uses host.Db only where a check needs
 * the raw tables.
 */
using Microsoft.EntityFrameworkCore;
using PELVAVIOAuthService.Results;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.DTOs.TaskTemplateCollections;
using DordeTro.DTOs.TaskTemplates;
using DordeTro.Interfaces;

namespace DordeTro.Tests;

public class TemplateTests
{
    /// <summary>
    /// Language id for translated reads. AddFileTranslation gives solution type 1 a German name and
    /// gives type 2 none, so type 2 falls back to its untranslated name.
    /// </summary>
    private const int German = 2;

    private static Task AddFileTranslation(TestHost host) => host.Db(db =>
    {
        db.TasksTaskSolutionTypeTrs.Add(new TasksTaskSolutionTypeTr { TaskSolutionTypeId = 1, LanguageId = German, Name = "Datei" });
        return Task.CompletedTask;
    });

    /// <summary>
    /// A German read names type 1 Datei, a listing in language 1 names it File, and after the
    /// update to type 2 the name falls back to TaskAttachment. Another unit sees no templates.
    /// After the delete, read, delete and update each answer TaskTemplate.NotFound.
    /// </summary>
    [Fact]
    public async Task TemplateReadsBackWithTranslatedTypeNameIsUpdatedAndDeleted()
    {
        await using var host = await TestHost.StartAsync();
        await AddFileTranslation(host);

        // ToCreate ties the DTO to the unit; the returned int is the new template id used by every
        // later call.
        var id = await host.Run<ITaskTemplateService, int>(s => s.AddTemplateAsync(new TaskTemplateAddDTO("Check", 1, "Look").ToCreate(TestHost.Unit)));

        var read = await host.Run<ITaskTemplateService, Result<TaskTemplateDTO>>(s => s.GetTemplateByIdAsync(id, German));
        Assert.Equal(("Check", "Datei"), (read.Value!.Subject, read.Value.TaskSolutionType.Name));
        var listed = await host.Run<ITaskTemplateService, List<TaskTemplateDTO>>(s => s.GetTemplates(TestHost.Unit, 1).ToListAsync());
        Assert.Equal("File", Assert.Single(listed).TaskSolutionType.Name);
        Assert.Empty(await host.Run<ITaskTemplateService, List<TaskTemplateDTO>>(s => s.GetTemplates(TestHost.Unit + 1, 1).ToListAsync()));

        var updated = await host.Run<ITaskTemplateService, Result<int>>(s => s.UpdateTemplateAsync(new TaskTemplateUpsertDTO(id, "Recheck", 2, "Again").ToUpdate(TestHost.Unit)));
        Assert.True(updated.IsSuccess);
        read = await host.Run<ITaskTemplateService, Result<TaskTemplateDTO>>(s => s.GetTemplateByIdAsync(id, German));
        Assert.Equal(("Recheck", "Again", "TaskAttachment"), (read.Value!.Subject, read.Value.SolutionHint, read.Value.TaskSolutionType.Name));

        Assert.True((await host.Run<ITaskTemplateService, Result>(s => s.DeleteTemplateAsync(id))).IsSuccess);
        read = await host.Run<ITaskTemplateService, Result<TaskTemplateDTO>>(s => s.GetTemplateByIdAsync(id, German));
        Assert.Equal("TaskTemplate.NotFound", read.Error.Code);
        Assert.Equal("TaskTemplate.NotFound", (await host.Run<ITaskTemplateService, Result>(s => s.DeleteTemplateAsync(id))).Error.Code);
        updated = await host.Run<ITaskTemplateService, Result<int>>(s => s.UpdateTemplateAsync(new TaskTemplateUpsertDTO(id, "Gone", 1, "").ToUpdate(TestHost.Unit)));
        Assert.Equal("TaskTemplate.NotFound", updated.Error.Code);
    }

    [Fact]
    public async Task CollectionIsEditedToANewListAndDeletedWithItsTemplates()
    {
        await using var host = await TestHost.StartAsync();
        await AddFileTranslation(host);
        var id = await host.Run<ITaskTemplateService, int>(s => s.AddTaskTemplateCollectionAsync(TestHost.Unit, new TaskTemplateCollectionAddDTO
        {
            Name = "Onboarding",
            TaskTemplates = [new("Desk", 1, "a"), new("Badge", 2, "b")],
        }));

        // The collection's templates come back in insertion order, so Desk (type 1, Datei) is
        // first and Badge (type 2, TaskAttachment) second.
        var all = await host.Run<ITaskTemplateService, List<TaskTemplateCollectionDTO>>(s => s.GetTaskTemplateCollections(TestHost.Unit, German)!.ToListAsync());
        var first = Assert.Single(all);
        Assert.Equal(["Desk:Datei", "Badge:TaskAttachment"], first.TaskTemplates.Select(t => $"{t.Subject}:{t.TaskSolutionType.Name}"));
        var kept = first.TaskTemplates[0].Id;
        // Updating a collection template on its own is reflected when the collection's templates
        // are listed.
        Assert.True((await host.Run<ITaskTemplateService, Result<int>>(s => s.UpdateTemplateAsync(new TaskTemplateUpsertDTO(kept, "Desk only", 1, "a").ToUpdate(TestHost.Unit)))).IsSuccess);
        var templates = await host.Run<ITaskTemplateService, List<TaskTemplateDTO>>(s => s.GetTemplatesOfCollectionAsync(id, 1).ToListAsync());
        Assert.Equal(["Badge", "Desk only"], templates.Select(t => t.Subject).Order());

        // The edit keeps the existing template by its id, adds Laptop as new through id 0, and
        // leaves Badge out. The collection is expected to end with exactly those two templates.
        var edited = await host.Run<ITaskTemplateService, Result<int>>(s => s.EditTaskTemplateCollectionAsync(id, new TaskTemplateCollectionUpdateDTO
        {
            Id = id,
            Name = "Start",
            TaskTemplates = [new(kept, "Desk and chair", 1, "a"), new(0, "Laptop", 1, "c")],
        }));
        Assert.True(edited.IsSuccess);

        var read = await host.Run<ITaskTemplateService, Result<TaskTemplateCollectionDTO?>>(s => s.GetTaskTemplateCollectionById(id, 1));
        Assert.Equal("Start", read.Value!.Name);
        Assert.Equal(["Desk and chair", "Laptop"], read.Value.TaskTemplates.Select(t => t.Subject).Order());
        // The kept template keeps its id rather than being recreated under a new one.
        Assert.Contains(read.Value.TaskTemplates, t => t.Id == kept);
        var ofCollection = await host.Run<ITaskTemplateService, List<TaskTemplateDTO>>(s => s.GetTemplatesOfCollectionAsync(id, 1).ToListAsync());
        Assert.Equal(["Desk and chair", "Laptop"], ofCollection.Select(t => t.Subject).Order());

        Assert.True((await host.Run<ITaskTemplateService, Result>(s => s.DeleteTaskTemplateCollectionAsync(id))).IsSuccess);
        // The tables are checked directly to prove that deleting the collection also removed its
        // templates.
        await host.Db(async db =>
        {
            Assert.False(await db.TasksTaskTemplateCollections.AnyAsync());
            Assert.False(await db.TasksTaskTemplates.AnyAsync());
        });
    }

    /// <summary>
    /// Read, delete and edit on unknown collection 9 each answer TaskTemplateCollection.NotFound,
    /// while listing its templates returns an empty list instead of an error.
    /// </summary>
    [Fact]
    public async Task MissingCollectionAnswersCollectionNotFound()
    {
        await using var host = await TestHost.StartAsync();

        var read = await host.Run<ITaskTemplateService, Result<TaskTemplateCollectionDTO?>>(s => s.GetTaskTemplateCollectionById(9, 1));
        var deleted = await host.Run<ITaskTemplateService, Result>(s => s.DeleteTaskTemplateCollectionAsync(9));
        var edited = await host.Run<ITaskTemplateService, Result<int>>(s => s.EditTaskTemplateCollectionAsync(9, new TaskTemplateCollectionUpdateDTO { Id = 9, Name = "x", TaskTemplates = [] }));

        Assert.All(new Result[] { read, deleted, edited }, r => Assert.Equal("TaskTemplateCollection.NotFound", r.Error.Code));
        Assert.Empty(await host.Run<ITaskTemplateService, List<TaskTemplateDTO>>(s => s.GetTemplatesOfCollectionAsync(9, 1).ToListAsync()));
    }
}
