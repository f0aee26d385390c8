/*
 * Reads task data through the shared _taskDB context without writing to it. CreateTask first
 * confirms that the user exists, then returns how many distinct unfinished tasks in the given unit
 * have that user as an agent. GetTaskSolutionTypesAsync lists solution types, each with its name
 * in the requested language or its default name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Principal;
using PELVAVIOAuthService.Errors;
using PELVAVIOAuthService.Results;
using DordeTro.DTOs.Tasks;
using DordeTro.DTOs.TaskSolutionTypes;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        public async Task<Result<int>> CreateTask(CreateTaskDto request, int userId, int unitId)
        {
            try
            {
                // Existence check only, so no rows are loaded; an unknown user ends in a failure
                // result before any task query runs.
                var _user = await _taskDB.UsersViews.AsNoTracking().AnyAsync(x => x.Id == userId);

                if (!_user)
                {
                    return Result.Failure<int>(UserErrors.NotFound(userId));
                }

                // The agent link and the task must both belong to unitId. Distinct counts each
                // task once even if the user has several agent rows for it, so rows for tasks 5, 5
                // and 7 give 2.
                var taskResponse = await (from ta in _taskDB.TasksTaskAgents.AsNoTracking()
                                          join t in _taskDB.TasksTasks.AsNoTracking() on ta.TaskId equals t.Id
                                          where ta.AgentId == userId && ta.UnitId == unitId && t.UnitId == unitId && !t.IsFinished
                                          select t.Id).Distinct().CountAsync();

                return Result.Success(taskResponse);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Gets all task solution types with translations for the specified language
        /// </summary>
        /// <param name="languageId">The language ID to get translations for</param>
        /// <returns>List of task solution types with names translated to the requested language</returns>
        public async Task<IEnumerable<TaskSolutionTypeDTO>> GetTaskSolutionTypesAsync(int languageId)
        {
            var taskSolutionTypeList = await _taskDB.TasksTaskSolutionTypes
                .Include(t => t.TasksTaskSolutionTypeTrs)
                .Select(x => new TaskSolutionTypeDTO()
                {
                    Id = x.Id,
                    Name = x.TasksTaskSolutionTypeTrs.FirstOrDefault(tr => tr.LanguageId == languageId) != null
                        ? x.TasksTaskSolutionTypeTrs.First(tr => tr.LanguageId == languageId).Name
                        : x.Name,
                })
                .ToListAsync();

            return taskSolutionTypeList;
        }
    }
}
