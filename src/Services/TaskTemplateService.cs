/*
 * Creates, reads, updates and deletes task templates and the collections that group them, all
 * through one shared database context. Reads project entities into DTOs for a given language id.
 * Some reads return an IQueryable that runs only when the caller enumerates it, so the context
 * must still be alive at that point. Writes save at once and return the entity id or a Result
 * carrying a NotFound error. Editing a collection deletes all of its templates and inserts the set
 * given in the DTO.
 */
using Microsoft.EntityFrameworkCore;
using PELVAVIOAuthService.Results;
using DordeTro.DTOs.TaskTemplateCollections;
using DordeTro.DTOs.TaskTemplates;
using DordeTro.Errors;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.Services;

public class TaskTemplateService(IApplicationDbContext dbContext) : ITaskTemplateService
{
    private readonly IApplicationDbContext db = dbContext;

    public async Task<int> AddTemplateAsync(TasksTaskTemplate entity)
    {
        await db.TasksTaskTemplates.AddAsync(entity);
        await db.Instance.SaveChangesAsync();

        // The id is read back after SaveChangesAsync has stored the row.
        return entity.Id;
    }

    public async Task<Result<int>> UpdateTemplateAsync(TasksTaskTemplate entity)
    {
        // The existence check is its own query, so a missing id returns NotFound instead of
        // reaching Update.
        if (!await db.TasksTaskTemplates.AnyAsync(x => x.Id == entity.Id))
        {
            return TaskTemplateErrors.NotFound(entity.Id);
        }

        // Update attaches the whole entity as modified, so every column but the template's
        // collection, which stays as stored, is written from the passed object.
        db.TasksTaskTemplates.Update(entity);
        db.Instance.Entry(entity).Property(x => x.TaskTemplateCollectionId).IsModified = false;
        await db.Instance.SaveChangesAsync();

        return Result.Success(entity.Id);
    }

    public async Task<Result> DeleteTemplateAsync(int templateId)
    {
        // SingleOrDefaultAsync gives null when no row matches, which leads to the NotFound result
        // below.
        var existingTemplate = await db.TasksTaskTemplates.SingleOrDefaultAsync(x => x.Id == templateId);

        if (existingTemplate is null)
        {
            return TaskTemplateErrors.NotFound(templateId);
        }

        db.TasksTaskTemplates.Remove(existingTemplate);
        await db.Instance.SaveChangesAsync();

        return Result.Success();
    }

    public async Task<Result<TaskTemplateDTO>> GetTemplateByIdAsync(int templateId, int languageId)
    {
        // AsNoTracking keeps the projected result out of the change tracker. A missing id gives
        // null.
        var Template = await db.TasksTaskTemplates
            .Where(x => x.Id == templateId)
            .Include(x => x.TaskSolutionType)
                .ThenInclude(x => x.TasksTaskSolutionTypeTrs)
            .Select(TaskTemplatesMapper.DtoProjection(languageId))
            .AsNoTracking()
            .SingleOrDefaultAsync();

        if (Template is null)
        {
            return Result.Failure<TaskTemplateDTO>(TaskTemplateErrors.NotFound(templateId));
        }

        return Result.Success(Template);
    }

    public IQueryable<TaskTemplateDTO> GetTemplates(int unitId, int languageId)
    {
        // Only builds the query and does not run it; the caller's enumeration or further filtering
        // decides when it hits the database.
        var res = db.TasksTaskTemplates.Where(x => x.UnitId == unitId)
            .Include(x => x.TaskSolutionType)
                .ThenInclude(x => x.TasksTaskSolutionTypeTrs)
            .Select(TaskTemplatesMapper.DtoProjection(languageId)).AsQueryable();
        return res;
    }

    public IQueryable<TaskTemplateCollectionDTO> GetTaskTemplateCollections(int unitId, int languageId)
    {
        // Filtered by unit like GetTemplates, and likewise left unexecuted for the caller to run.
        var res = db.TasksTaskTemplateCollections
            .Where(x => x.UnitId == unitId)
            .Include(x => x.TasksTaskTemplates)
                .ThenInclude(x => x.TaskSolutionType)
                    .ThenInclude(x => x.TasksTaskSolutionTypeTrs)
            .Select(TaskTemplateCollectionsMapper
                .DtoProjection(languageId))
            .AsQueryable();

        return res;
    }

    public async Task<Result<TaskTemplateCollectionDTO>> GetTaskTemplateCollectionById(int taskTemplateCollectionId, int languageId)
    {
        // Looks up by collection id alone, without a unit filter. A missing id gives null and so
        // NotFound.
        var collection = await db.TasksTaskTemplateCollections
            .Where(x => x.Id == taskTemplateCollectionId)
                .Include(x => x.TasksTaskTemplates)
                    .ThenInclude(x => x.TaskSolutionType)
                        .ThenInclude(x => x.TasksTaskSolutionTypeTrs)
            .Select(TaskTemplateCollectionsMapper
                .DtoProjection(languageId))
            .SingleOrDefaultAsync();
        if (collection is null)
        {
            return Result.Failure<TaskTemplateCollectionDTO>(TaskTemplateCollectionErrors.NotFound(taskTemplateCollectionId));
        }

        return Result.Success(collection);
    }

    public IQueryable<TaskTemplateDTO> GetTemplatesOfCollectionAsync(int templateCollectionId, int languageId)
    {
        // A missing collection id gives an empty result rather than a NotFound error, because the
        // query only flattens the templates of matching collections.
        return db.TasksTaskTemplateCollections
            .Where(x => x.Id == templateCollectionId)
            .SelectMany(x => x.TasksTaskTemplates)
            .Select(TaskTemplatesMapper.DtoProjection(languageId))
            .AsQueryable();
    }

    public async Task<int> AddTaskTemplateCollectionAsync(int unitId, TaskTemplateCollectionAddDTO dto)
    {
        // Every new template takes the unit id passed in, not one from the DTO. They are linked
        // through the navigation list, so one save inserts the collection and all its templates
        // together.
        var TasksTaskTemplateCollection = new TasksTaskTemplateCollection
        {
            UnitId = unitId,
            Name = dto.Name,
            TasksTaskTemplates = dto.TaskTemplates.Select(e => new TasksTaskTemplate()
            {
                Subject = e.Subject,
                UnitId = unitId,
                SolutionHint = e.SolutionHint,
                TaskSolutionTypeId = e.TaskSolutionTypeId,
            }).ToList(),
        };
        await db.TasksTaskTemplateCollections.AddAsync(TasksTaskTemplateCollection);
        await db.Instance.SaveChangesAsync();
        // The collection id is read back after the save has stored the row.
        return TasksTaskTemplateCollection.Id;
    }

    public async Task<Result<int>> EditTaskTemplateCollectionAsync(int templateCollectionId, TaskTemplateCollectionUpdateDTO dto)
    {
        // The templates are loaded with the collection so the existing ones can be marked for
        // deletion below.
        var collection = await db.TasksTaskTemplateCollections
          .Include(x => x.TasksTaskTemplates)
          .SingleOrDefaultAsync(x => x.Id == templateCollectionId);
        if (collection is null) return TaskTemplateCollectionErrors.NotFound(templateCollectionId);

        collection.Name = dto.Name;

        // Every current template is marked deleted before the new set is added, so nothing from
        // the old list is kept, even when a DTO carries the same Id.
        db.TasksTaskTemplates.RemoveRange(collection.TasksTaskTemplates);

        collection.TasksTaskTemplates.Clear();

        foreach (var templateDto in dto.TaskTemplates)
        {
            // Each DTO becomes a new template entity with the DTO's Id and the collection's unit
            // id, attached through the navigation list.
            collection.TasksTaskTemplates.Add(new TasksTaskTemplate
            {
                Id = templateDto.Id,
                Subject = templateDto.Subject,
                UnitId = collection.UnitId,
                SolutionHint = templateDto.SolutionHint,
                TaskSolutionTypeId = templateDto.TaskSolutionTypeId
            });
        }

        // One save applies the name change, the deletions and the inserts together.
        await db.Instance.SaveChangesAsync();
        return templateCollectionId;
    }

    public async Task<Result> DeleteTaskTemplateCollectionAsync(int taskTemplateCollectionId)
    {
        var templateCollection = await db.TasksTaskTemplateCollections
           .Include(x => x.TasksTaskTemplates)
           .SingleOrDefaultAsync(x => x.Id == taskTemplateCollectionId);

        if (templateCollection is null)
        {
            return TaskTemplateCollectionErrors.NotFound(taskTemplateCollectionId);
        }

        // The loaded templates are marked deleted together with the collection, so the single
        // SaveChangesAsync below removes both.
        db.TasksTaskTemplates.RemoveRange(templateCollection.TasksTaskTemplates);

        db.TasksTaskTemplateCollections.Remove(templateCollection);

        await db.Instance.SaveChangesAsync();

        return Result.Success();
    }
}
