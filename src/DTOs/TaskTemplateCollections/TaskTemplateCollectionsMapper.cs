/*
 * Turns template collection entities into TaskTemplateCollectionDTO objects in two ways.
 * DtoProjection returns an expression tree for use inside a query, so a provider such as EF Core
 * can build the nested result, including the translation lookup, as part of that query. ToDto maps
 * an entity that is already in memory. Both take a language id so that names can be shown in that
 * language.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Linq.Expressions;
using DordeTro.DTOs.TaskSolutionTypes;
using DordeTro.DTOs.TaskTemplates;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.DTOs.TaskTemplateCollections
{
    public static class TaskTemplateCollectionsMapper
    {

        /// <summary>
        /// Each template's solution type name is the first translation whose LanguageId matches, or
        /// else the type's own Name; for example, with languageId 2 and no row for language 2, the
        /// untranslated Name is used.
        /// </summary>
        public static Expression<Func<TasksTaskTemplateCollection, TaskTemplateCollectionDTO>> DtoProjection(int languageId)
        {

            Expression<Func<TasksTaskTemplate, TaskTemplateDTO>> taskTemplateProjection = TaskTemplatesMapper.DtoProjection(languageId);

            return entity => new TaskTemplateCollectionDTO
            {
                Id = entity.Id,
                Name = entity.Name,
                TaskTemplates = entity.TasksTaskTemplates.Select(t => new TaskTemplateDTO
                {
                    Id = t.Id,
                    Subject = t.Subject,
                    TaskSolutionTypeId = t.TaskSolutionTypeId,
                    SolutionHint = t.SolutionHint,
                    TaskSolutionType = new TaskSolutionTypeDTO
                    {
                        Id = t.TaskSolutionType.Id,
                        Name = t.TaskSolutionType.TasksTaskSolutionTypeTrs
                            .Where(tr => tr.LanguageId == languageId)
                            .Select(tr => tr.Name)
                            .FirstOrDefault() ?? t.TaskSolutionType.Name
                    }
                }).ToList()
            };
        }

        /// <summary>
        /// Maps only the templates in the entity's collection, so they must be loaded beforehand
        /// for the result to list them.
        /// </summary>
        public static TaskTemplateCollectionDTO ToDto(this TasksTaskTemplateCollection entity, int languageId) =>
            new TaskTemplateCollectionDTO
            {
                Id = entity.Id,
                Name = entity.Name,
                TaskTemplates = entity.TasksTaskTemplates
                    .Select(x => x.ToDto(languageId))
                    .ToList()
            };

    }
}
