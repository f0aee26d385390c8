using PELVAVIOAuthService.Results;
using DordeTro.DTOs.Common.Dashboard;
using DordeTro.DTOs.Tasks;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
using DordeTro.DTOs.TaskSolutionTypes;
using DordeTro.Errors;
using DordeTro.Interfaces;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        public async Task<bool> ResetTaskStartDate(int taskId, int unitId)
        {
            // Matching on both id and unit means a task from another unit reads as not found, and
            // false is returned.
            var existingTask = await _taskDB.TasksTasks
                .FirstOrDefaultAsync(t => t.Id == taskId && t.UnitId == unitId);
                
            if (existingTask == null)
            {
                return false;
            }
            
            // Reset start date to null
            existingTask.StartedDate = null;
            
            await _taskDB.Instance.SaveChangesAsync();
            return true;
        }
        
        public async Task<bool> ResetTaskDueDate(int taskId, int unitId)
        {
            // This uses the same id-and-unit match as ResetTaskStartDate.
            var existingTask = await _taskDB.TasksTasks
                .FirstOrDefaultAsync(t => t.Id == taskId && t.UnitId == unitId);
                
            if (existingTask == null)
            {
                return false;
            }
            
            // Reset due date to null
            existingTask.DueDate = null;
            
            await _taskDB.Instance.SaveChangesAsync();
            return true;
        }

        public async Task<int> AddTaskAsync(TasksTask task)
        {
            await _taskDB.TasksTasks.AddAsync(task);
            await _taskDB.Instance.SaveChangesAsync();

            // The Id is read after SaveChangesAsync, because the database assigns it on insert.
            return task.Id;
        }

        public async Task<Result<TicketTaskDTO>> GetByIdAsync(int taskId)
        {
            // SingleOrDefaultAsync throws if more than one row has this Id.
            var task = await TasksMapper.MapToTicketTaskDTO(_taskDB.TasksTasks.AsNoTracking().Where(x => x.Id == taskId)).SingleOrDefaultAsync();

            if (task == null)
            {
                return Result<TicketTaskDTO>.Failure(TaskErrors.NotFound(taskId));
            }

            return Result.Success(task);
        }

        public async Task<Result> DeleteTaskAsync(int taskId)
        {
            // There is no unit check here, so any task id can be deleted.
            var task = await _taskDB.TasksTasks.SingleOrDefaultAsync(x => x.Id == taskId);

            if (task == null)
            {
                return Result<TicketTaskDTO>.Failure(TaskErrors.NotFound(taskId));
            }

            _taskDB.TasksTasks.Remove(task);
            await _taskDB.Instance.SaveChangesAsync();

            return Result.Success();
        }

        public async Task<Result> FinishTaskAsync(int taskId)
        {
            var task = await _taskDB.TasksTasks.SingleOrDefaultAsync(x => x.Id == taskId);

            if (task == null)
            {
                return Result.Failure(TaskErrors.NotFound(taskId));
            }

            // Finishing twice is rejected, so FinishedAt keeps the time of the first finish.
            if (task.IsFinished)
            {
                return Result.Failure(TaskErrors.AlreadyFinished(taskId));
            }

            task.IsFinished = true;
            task.FinishedAt = DateTime.UtcNow; // Set the FinishedAt date
            
            // Automatically move task to "Done" column (ProgressId = 3) when finished
            await UpdateKanbanAfterProgressChanged(task, 3); // Move to "Done" progress (ID 3)
            
            // work on open activities and make them close 
            await FinishAllActivities(taskId);

            // task is done
            task.ProgressId = 3;
            await _taskDB.Instance.SaveChangesAsync();

            return Result.Success();
        }

        public async Task<Result> FinishTaskAsync(int taskId, string text)
        {
            var task = await _taskDB.TasksTasks.SingleOrDefaultAsync(x => x.Id == taskId);

            if (task == null)
                return Result.Failure(TaskErrors.NotFound(taskId));

            if (task.IsFinished)
                return Result.Failure(TaskErrors.AlreadyFinished(taskId));

            // mark task finished
            task.IsFinished = true;
            task.FinishedAt = DateTime.UtcNow; // Set the FinishedAt date
            
            // Automatically move task to "Done" column (ProgressId = 3) when finished
            await UpdateKanbanAfterProgressChanged(task, 3); // Move to "Done" progress (ID 3)
            
            // work on open activities and make them close 
            await FinishAllActivities(taskId);

            // task is done
            task.ProgressId = 3;

            // store the text solution value
            await _taskDB.TasksTaskSolutionValues.AddAsync(new TasksTaskSolutionValue
            {
                TaskId = taskId,
                StringValue = text
            });

            await _taskDB.Instance.SaveChangesAsync();

            return Result.Success();
        }

        public async Task<Result> FinishTaskAsync(int taskId, double number)
        {
            var task = await _taskDB.TasksTasks.SingleOrDefaultAsync(x => x.Id == taskId);

            if (task == null)
                return Result.Failure(TaskErrors.NotFound(taskId));

            if (task.IsFinished)
                return Result.Failure(TaskErrors.AlreadyFinished(taskId));

            // mark task finished
            task.IsFinished = true;
            task.FinishedAt = DateTime.UtcNow; // Set the FinishedAt date
            
            // Automatically move task to "Done" column (ProgressId = 3) when finished
            await UpdateKanbanAfterProgressChanged(task, 3); // Move to "Done" progress (ID 3)
            
            // work on open activities and make them close 
            await FinishAllActivities(taskId);

            // task is done
            task.ProgressId = 3;

            // store the solution value
            await _taskDB.TasksTaskSolutionValues.AddAsync(new TasksTaskSolutionValue
            {
                TaskId = taskId,
                NumberValue = number
            });

            await _taskDB.Instance.SaveChangesAsync();

            return Result.Success();
        }

        /// <summary>
        /// Finishes the task through UpdateTaskProgress, which stores the files as its solution.
        /// </summary>
        public async Task<Result> FinishTaskAsync(int taskId, List<IFormFile> files, int unitId, int userId)
        {
            return await UpdateTaskProgress(taskId, files, unitId, userId);
        }

        public async Task<IEnumerable<TaskSolutionTypeDTO>> GetSolutionTypesAsync(int languageId)
        {
            return await GetTaskSolutionTypesAsync(languageId);
        }

        public IQueryable<TicketTaskDTO> GetTasksForTicketAsync(string encodedTicketId)
        {
            return TasksMapper.MapToTicketTaskDTO(_taskDB.TasksTasks.AsNoTracking().Where(x => x.EncodedTicketId == encodedTicketId));
        }

        /// <summary>
        /// The unit's tasks on which userId is an agent, each joined with that user and person.
        /// </summary>
        public IQueryable<TaskDTO> GetTasksForUserQueryable(int userId, int unitId, bool showOnlyInProgress, int? createdById)
        {
            return (from t in _taskDB.TasksTasks.AsNoTracking()
                    from u in _taskDB.UsersViews
                    join p in _taskDB.PersonsViews on u.PersonId equals p.Id
                    where u.Id == userId && t.UnitId == unitId && t.TasksTaskAgents.Any(a => a.AgentId == userId)
                          && (!showOnlyInProgress || !t.IsFinished)
                          && (createdById == null || t.CreatedBy == createdById)
                    select new TaskJoinResult { Task = t, Agent = u, Person = p })
                .Select(TasksMapper.TicketTaskDTOProjection());
        }

        public IQueryable<TicketTaskDTO> GetTasksQueryable(int unitId)
        {
            return TasksMapper.MapToTicketTaskDTO(_taskDB.TasksTasks.AsNoTracking().Where(x => x.UnitId == unitId));
        }

        public async Task<Result<int>> GetCurrentUserTasksCount(int userId, int unitId)
        {
            // mapping the DB entity which has the complex structure of TasksTask to TicketTaskDTO so the users object is accessible
            var tasksCount = await TasksMapper.MapToTicketTaskDTO(_taskDB.TasksTasks.Where(x => x.UnitId == unitId && x.UserTasks.Select(x => x.PersonId).Contains(userId)))
                                                    .CountAsync();

            return Result<int>.Success(tasksCount);
        }

        /// <summary>
        /// Reopens through SetTaskAsFinished, which also drops the solution and moves the card.
        /// </summary>
        public async Task<bool> ReopenTaskAsync(int taskId, int unitId, int? progressId = null)
        {
            return await SetTaskAsFinished(taskId, unitId, progressId);
        }


        public async Task<Result> AddBatch(List<TasksTask> tasks)
        {
            // All tasks are inserted in one SaveChangesAsync. If one fails, none are saved.
            await _taskDB.TasksTasks.AddRangeAsync(tasks);
            await _taskDB.Instance.SaveChangesAsync();
            return Result.Success();
        }

        /// <summary>
        /// Get total count of tasks grouped by creator (UserTasks entries)
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="unitId"></param>
        /// <returns></returns>
        public async Task<List<UserTaskCountsDTO>> GetUserTasksGroupedByCreatorAsync(int userId, int unitId)
        {
            // Get tasks created by the current user
            var userTasks = _taskDB.TasksTasks
                .AsNoTracking()
                .Where(t => t.UnitId == unitId &&
                           t.UserTasks.Any(ut => ut.PersonId == userId && ut.UserTaskTypeId == 1)); // 1 = CreatedBy

            // Tasks are grouped by the PersonId of their first type-1 UserTasks entry. Because the
            // filter above only keeps tasks whose type-1 entry is the current user, the groups
            // normally collapse to that one user. A task with several type-1 entries lands under
            // whichever entry the database returns first.
            var tasksByCreator = await userTasks
                .GroupBy(t => t.UserTasks.Where(ut => ut.UserTaskTypeId == 1).Select(ut => ut.PersonId).FirstOrDefault())
                .Select(g => new
                {
                    UserId = g.Key,
                    TotalTasksCount = g.Count(),
                    NewTasksCount = g.Count(x => x.ProgressId == 0),
                    InProgressTasksCount = g.Count(x => x.ProgressId == 1),
                    PendingTasksCount = g.Count(x => x.ProgressId == 4),
                    DoneTasksCount = g.Count(x => x.ProgressId == 3)
                })
                .ToListAsync();

            // Get all user IDs to fetch their info
            var userIds = tasksByCreator.Where(x => x.UserId != null).Select(x => x.UserId).ToList();

            var users = await _taskDB.UsersViews
                                      .Where(x => userIds.Contains(x.PersonId))
                                      .ToListAsync();

            // Combine the data
            var result = tasksByCreator
                .Where(x => x.UserId != null)
                .Select(stats => {
                    var user = users.FirstOrDefault(u => u.PersonId == stats.UserId);
                    return new UserTaskCountsDTO
                    {
                        UserId = stats.UserId.Value,
                        UserName = user != null ? user.UserName ?? "" : "Unknown",
                        UserFullName = user != null && user.PersonName != null ? user.PersonName ?? "" : "",
                        TotalTasksCount = stats.TotalTasksCount,
                        NewTasksCount = stats.NewTasksCount,
                        InProgressTasksCount = stats.InProgressTasksCount,
                        PendingTasksCount = stats.PendingTasksCount,
                        DoneTasksCount = stats.DoneTasksCount
                    };
                })
                .OrderByDescending(x => x.TotalTasksCount)
                .ToList();

            return result;
        }

        public async Task<int> DashboardNumberOfTasks(DateTime startDate, DateTime endDate, int unitId)
        {
            var tasksCount = await _taskDB.TasksTasks
                .Where(x => x.UnitId == unitId && x.CreatedAt >= startDate && x.CreatedAt < endDate).CountAsync();

            return tasksCount;
        }

        public async Task<int> DashboardNumberOfFinishedTasks(DateTime startDate, DateTime endDate, int unitId)
        {
            var tasksCount = await _taskDB.TasksTasks
                .Where(x => x.UnitId == unitId && x.CreatedAt >= startDate && x.CreatedAt < endDate)
                .Where(x => x.IsFinished == true).CountAsync();

            return tasksCount;
        }

        public async Task<int> DashboardNumberOfOverdueTasks(DateTime startDate, DateTime endDate, int unitId)
        {
            // Overdue means unfinished with a DueDate before the current UTC time. A task with a
            // null DueDate never counts, because the comparison with null is false. Clearing a due
            // date through ResetTaskDueDate therefore removes the task from this figure.
            var tasksCount = await _taskDB.TasksTasks
                .Where(x => x.UnitId == unitId && x.CreatedAt >= startDate && x.CreatedAt < endDate)
                .Where(x => x.IsFinished != true && x.DueDate < DateTime.UtcNow).CountAsync();

            return tasksCount;
        }

        public async Task<int> DashboardNumberOfInProgressTasks(DateTime startDate, DateTime endDate, int unitId)
        {
            // In-progress tasks = Total tasks - Finished tasks (based on the available fields)
            var totalTasks = await DashboardNumberOfTasks(startDate, endDate, unitId);
            // Both counts use the same half-open window [startDate, endDate). Changing one filter
            // without the other breaks the subtraction.
            var finishedTasks = await DashboardNumberOfFinishedTasks(startDate, endDate, unitId);
            
            // This counts every unfinished task in the window. Overdue tasks are included too, so
            // this number overlaps DashboardNumberOfOverdueTasks. For example, 20 created and 12
            // finished gives 8, even if 3 of those 8 are overdue.
            return totalTasks - finishedTasks;
        }

        public async Task<List<NameWithCountDto>> DashboardGetTasksByMonthAsync(DateTime startDate, DateTime endDate, int unitId)
        {
            // Months are ordered by year and month in the query; only then are they named.
            var tasksCount = await _taskDB.TasksTasks
                .AsNoTracking()
                .Where(x => x.UnitId == unitId && x.CreatedAt >= startDate && x.CreatedAt < endDate)
                .GroupBy(x => new { x.CreatedAt.Year, x.CreatedAt.Month })
                .OrderBy(g => g.Key.Year)
                .ThenBy(g => g.Key.Month)
                .Select(g => new NameWithCountDto(
                    g.Key.Month > 0 ? new DateTime(g.Key.Year, g.Key.Month, 1).ToString("MMMM yyyy", CultureInfo.InvariantCulture) : g.Key.Year.ToString(),
                    g.Count()
                ))
                .ToListAsync();

            return tasksCount;
        }
        
        /// <summary>
        /// Get top agents with most tasks by user for dashboard
        /// </summary>
        /// <param name="startDate">Start date for filtering</param>
        /// <param name="endDate">End date for filtering</param>
        /// <param name="unitId">Unit ID</param>
        /// <param name="top">Top N agents to return</param>
        /// <returns></returns>
        public async Task<List<NameWithCountDto>> DashboardTasksPerAgent(DateTime startDate, DateTime endDate, int unitId, int top = 5)
        {
            var tasksPerUser = await _taskDB.TasksTasks
                .AsNoTracking()
                .Where(x => x.UnitId == unitId && x.CreatedAt >= startDate && x.CreatedAt < endDate && x.CreatedByUser != null)
                .GroupBy(x => x.CreatedByUser.UserName)
                .Select(g => new { Username = g.Key ?? "Unknown", Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .Take(top)
                .ToListAsync();

            return tasksPerUser
                .Select(x => new NameWithCountDto(x.Username, x.Count))
                .ToList();
        }
        
        /// <summary>
        /// Get top agents with most overdue tasks for dashboard
        /// </summary>
        /// <param name="startDate">Start date for filtering</param>
        /// <param name="endDate">End date for filtering</param>
        /// <param name="unitId">Unit ID</param>
        /// <param name="top">Top N agents to return</param>
        /// <returns></returns>
        public async Task<List<NameWithCountDto>> DashboardOverdueTasksPerAgent(DateTime startDate, DateTime endDate, int unitId, int top = 5)
        {
            var overdueTasksPerUser = await _taskDB.TasksTasks
                .AsNoTracking()
                .Where(x => x.UnitId == unitId && 
                           x.CreatedAt >= startDate && 
                           x.CreatedAt < endDate && 
                           x.IsFinished != true && 
                           x.DueDate < DateTime.UtcNow &&
                           x.CreatedByUser != null)
                .GroupBy(x => x.CreatedByUser.UserName)
                .Select(g => new { Username = g.Key ?? "Unknown", Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .Take(top)
                .ToListAsync();

            return overdueTasksPerUser
                .Select(x => new NameWithCountDto(x.Username, x.Count))
                .ToList();
        }

        /// <summary>
        /// Get list of users that can be assigned tasks (DropBox format)
        /// </summary>
        /// <param name="unitId"></param>
        /// <returns></returns>
        public async Task<List<TaskAgentDTO>> GetTaskUsers(int unitId)
        {
            // This is an inner join. Users whose PersonId has no matching PersonsViews row are
            // dropped.
            var users = await _taskDB.UsersViews
                .Join(_taskDB.PersonsViews,
                      u => u.PersonId,
                      p => p.Id,
                      (u, p) => new TaskAgentDTO
                      {
                          Id = (int)u.Id,
                          UnitId = u.UnitId ?? 1,
                          PersonId = (int)p.Id,
                          userName = u.UserName ?? string.Empty,
                          EmailAddress = u.EmailAddress ?? string.Empty,
                          IsActive = u.IsActive ?? false,
                          LanguageId = u.LanguageId,
                          defaultDepartmentId = u.DefaultDepartmentId,
                          DefaultPositionId = u.DefaultPositionId
                      })
                .Where(u => u.UnitId == unitId)
                .ToListAsync();

            return users;
        }

        /// <summary>
        /// Get all task progresses with translations
        /// </summary>
        /// <param name="unitId">Unit ID to filter progresses</param>
        /// <param name="langId">Language ID for translations</param>
        /// <returns>List of task progresses</returns>
        public async Task<List<TaskProgressDTO>> GetTasksProgresses(int unitId, int langId)
        {
            // Since TasksProgress doesn't have UnitRestrictionRel, we'll need to get progresses directly from database
            // For now, return all progresses as this table appears to be system-wide
            var progresses = await _taskDB.TasksTaskProgresses
                                        .Select(tp => new TaskProgressDTO
                                        {
                                            Id = (int)tp.Id, // Convert nullable int to int
                                            Name = tp.Name ?? string.Empty, // Handle null
                                            Color = tp.Color ?? string.Empty, // Handle null
                                            IpAddress = tp.IpAddress,
                                            CreatedAt = tp.CreatedAt,
                                            UpdatedAt = tp.UpdatedAt
                                        })
                                        .ToListAsync();

            return progresses;
        }
        
        /// <summary>
        /// Get all task progresses with translations for form dropdowns (excludes specific progresses)
        /// </summary>
        /// <param name="unitId">Unit ID to filter progresses</param>
        /// <param name="langId">Language ID for translations</param>
        /// <returns>List of task progresses excluding Unknown (0), Done (3), and Pending (4)</returns>
        public async Task<List<TaskProgressDTO>> GetTasksProgressesForForm(int unitId, int langId)
        {
            // Get progresses excluding Unknown (0), Done (3), and Pending (4)
            var excludedIds = new[] { 0, 3, 4 }; // Unknown, Done, Pending
            
            var progresses = await _taskDB.TasksTaskProgresses
                                        .Where(tp => tp.Id == null || !excludedIds.Contains((int)tp.Id))
                                        .Select(tp => new TaskProgressDTO
                                        {
                                            Id = (int)tp.Id, // Convert nullable int to int
                                            Name = tp.Name ?? string.Empty, // Handle null
                                            Color = tp.Color ?? string.Empty, // Handle null
                                            IpAddress = tp.IpAddress,
                                            CreatedAt = tp.CreatedAt,
                                            UpdatedAt = tp.UpdatedAt
                                        })
                                        .ToListAsync();

            return progresses;
        }

        /// <summary>
        /// Get all task priorities with translations
        /// </summary>
        /// <param name="unitId">Unit ID to filter priorities</param>
        /// <param name="langId">Language ID for translations</param>
        /// <returns>List of task priorities</returns>
        public async Task<List<TaskPriorityDTO>> GetTasksPriorities(int unitId, int langId)
        {
            // Get the priorities using a join with restrictions
            var priorities = await _taskDB.TasksTaskPriorities
                                        .Where(tp => tp.UnitRestrictionRel.Any(restriction => 
                                            restriction.UnitId == unitId && restriction.IsActive == true))
                                        .Select(tp => new TaskPriorityDTO
                                        {
                                            Id = (int)tp.Id, // Convert nullable int to int
                                            Name = tp.Name ?? string.Empty, // Handle null
                                            Color = tp.Color ?? string.Empty, // Handle null
                                            IpAddress = tp.IpAddress,
                                            CreatedAt = tp.CreatedAt,
                                            UpdatedAt = tp.UpdatedAt
                                        })
                                        .ToListAsync();

            return priorities;
        }
        
        /// <summary>
        /// Get language ID by language code
        /// </summary>
        /// <param name="languageCode">Language code (e.g., 'en', 'ar', etc.)</param>
        /// <returns>Language ID or default to English (1) if not found</returns>
        public async Task<int> GetLanguageId(string languageCode)
        {
            // This query runs synchronously, even though the method is async.
            var language = _taskDB.LanguagesViews
                .FirstOrDefault(x => x.Code == languageCode);

            if (language == null)
            {
                // An unknown code, or a null code, falls back to language id 1.
                return 1; // Default to English (1) if not found
            }

            // This assumes the matched row has a non-null Id. Value throws otherwise.
            return language.Id.Value;
        }
    }
}
