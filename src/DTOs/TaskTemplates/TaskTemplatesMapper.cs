/*
 * Converts between task template entities and their DTOs in both directions. Reads go through
 * either a LINQ expression that a query provider can translate, or an in-memory extension on a
 * loaded entity. Writes build new entities from the add or upsert DTOs. The unit id always comes
 * from the caller rather than from a DTO.
 */
using System.Linq.Expressions;
using DordeTro.DTOs.TaskSolutionTypes;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.DTOs.TaskTemplates;

public static class TaskTemplatesMapper
{
    /// <summary>
    /// Because FirstOrDefault yields null when no translation row matches, the name falls back to
    /// the base name: with languageId 2 and only a language-1 row, the untranslated name is used.
    /// </summary>
    public static Expression<Func<TasksTaskTemplate, TaskTemplateDTO>> DtoProjection(int languageId) => entity => new TaskTemplateDTO
    {
        Id = entity.Id,
        Subject = entity.Subject,
        TaskSolutionTypeId = entity.TaskSolutionTypeId,
        SolutionHint = entity.SolutionHint,
        TaskSolutionType = new TaskSolutionTypeDTO
        {
            Id = entity.TaskSolutionType.Id,
            Name = entity.TaskSolutionType.TasksTaskSolutionTypeTrs
                            .Where(tr => tr.LanguageId == languageId)
                            .Select(tr => tr.Name)
                            .FirstOrDefault()
                       ?? entity.TaskSolutionType.Name,
        },
    };

    /// <summary>
    /// Requires TaskSolutionType to be loaded already, since it is dereferenced here before its own
    /// mapping runs.
    /// </summary>
    public static TaskTemplateDTO ToDto(this TasksTaskTemplate entity, int languageId)
    {
        return new TaskTemplateDTO
        {
            Id = entity.Id,
            Subject = entity.Subject,
            SolutionHint = entity.SolutionHint,
            TaskSolutionTypeId = entity.TaskSolutionTypeId,
            TaskSolutionType = entity.TaskSolutionType.ToDto(languageId),
        };
    }

    public static TasksTaskTemplate ToCreate(this TaskTemplateAddDTO dto, int unitId)
    {
        return new TasksTaskTemplate
        {
            Id = 0,
            Subject = dto.Subject,
            UnitId = unitId,
            SolutionHint = dto.SolutionHint,
            TaskSolutionTypeId = dto.TaskSolutionTypeId,
        };
    }

    /// <summary>
    /// Builds a fresh, untracked entity that carries the DTO's id, so each mapped field comes from
    /// the DTO and the caller's unit id.
    /// </summary>
    public static TasksTaskTemplate ToUpdate(this TaskTemplateUpsertDTO dto, int unitId)
    {
        return new TasksTaskTemplate
        {
            Id = dto.Id,
            Subject = dto.Subject,
            UnitId = unitId,
            SolutionHint = dto.SolutionHint,
            TaskSolutionTypeId = dto.TaskSolutionTypeId,
        };
    }
}
