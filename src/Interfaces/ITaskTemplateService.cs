/*
 * Contract for task templates, and for collections of them within a unit: adding, reading,
 * updating and deleting each. The read methods take a language id for translated text.
 */
namespace DordeTro.Interfaces;

using PELVAVIOAuthService.Results;
using DordeTro.DTOs.TaskTemplateCollections;
using DordeTro.DTOs.TaskTemplates;
using PELVAVIOTasksDB.Models.ContextGeneral;

public interface ITaskTemplateService
{
    Task<int> AddTemplateAsync(TasksTaskTemplate entity);
    Task<Result> DeleteTemplateAsync(int templateId);
    Task<Result<int>> UpdateTemplateAsync(TasksTaskTemplate entity);
    /// <summary>
    /// Returns a deferred query, so the caller can add filters or paging before it runs. The caller
    /// must enumerate it before the scoped service's lifetime ends.
    /// </summary>
    public IQueryable<TaskTemplateDTO> GetTemplates(int unitId, int languageId);
    public Task<Result<TaskTemplateDTO>> GetTemplateByIdAsync(int templateId, int languageId);
    public Task<int> AddTaskTemplateCollectionAsync(int unitId, TaskTemplateCollectionAddDTO dto);
    /// <summary>
    /// The result is nullable, so callers must check for null before composing further query
    /// operators on it.
    /// </summary>
    public IQueryable<TaskTemplateCollectionDTO>? GetTaskTemplateCollections(int unitId, int languageId);
    public Task<Result<TaskTemplateCollectionDTO?>> GetTaskTemplateCollectionById(int taskTemplateCollectionId, int languageId);
    public Task<Result> DeleteTaskTemplateCollectionAsync(int taskTemplateCollectionId);
    /// <summary>
    /// Returns a deferred query rather than a Task, so nothing executes until the caller enumerates
    /// it.
    /// </summary>
    public IQueryable<TaskTemplateDTO> GetTemplatesOfCollectionAsync(int templateCollectionId, int languageId);
    public Task<Result<int>> EditTaskTemplateCollectionAsync(int templateCollectionId, TaskTemplateCollectionUpdateDTO dto);
}
