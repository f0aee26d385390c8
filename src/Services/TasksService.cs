/*
 * Reads a unit's tasks from the database context and shapes them into TaskDTO objects: progress
 * and priority names in the requested language, attachments split into solution and ordinary ones,
 * and the solution value. GetTasksDataSource and GetTasksList build the same projection inside the
 * database query. The first returns unfinished tasks by ticket and agent; the second works from a
 * filter object and then sorts in memory through GetOrderByFunc. GetTaskById loads one entity with
 * its related rows, plus a lookup of the unit's users, and maps it in memory, also filling agents,
 * watchers and activities. Each task query filters on unitId and runs with AsNoTracking.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using PELVAVIODocumentManagementSystem_Backend.Interfaces;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.DTOs.TaskSolutions;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using System.Linq.Expressions;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        /// <summary>
        /// Database context that every method here queries; the list methods project straight from
        /// its TasksTasks set, and GetTaskById also reads its user and person views.
        /// </summary>
        private readonly IApplicationDbContext _taskDB;
        private readonly IFileManagerTasks _fileManagerTasks;
        private readonly IAzureBlobService _azureBlobService;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Only stores the injected dependencies for later calls; no query runs here.
        /// </summary>
        public TasksService(IApplicationDbContext taskDB, IFileManagerTasks fileManagerTasks, IAzureBlobService azureBlobService, IConfiguration configuration)
        {
            _taskDB = taskDB;
            _fileManagerTasks = fileManagerTasks;
            _azureBlobService = azureBlobService;
            _configuration = configuration;
        }
        /// <summary>
        /// Returns the unit's unfinished tasks on which agentId is an agent and of the ticket
        /// encodedTicketId; a null filter leaves that condition out.
        /// </summary>
        public async Task<List<TaskDTO>> GetTasksDataSource(int unitId, int langId, string? encodedTicketId = null, int? agentId = null)
        {
            // Create base query
            IQueryable<TaskDTO> query = _taskDB.TasksTasks
                .AsNoTracking()
                .Include(a => a.TasksTaskAgents)
                .Include(w => w.TasksTaskWatchers)
                .Include(ac => ac.TasksTaskActivities)
                .Include(p => p.Progress)
                .ThenInclude(t => t.TasksTaskProgressTranslations)
                .Include(p => p.Priority)
                .ThenInclude(t => t.TasksTaskPriorityTranslations)
                .Include(a => a.TasksTaskAttachments)
                .Include(s => s.TasksTaskSolutionValue)
                .Where(t => t.UnitId == unitId && t.IsFinished == false && (encodedTicketId == null || t.EncodedTicketId == encodedTicketId) && (agentId == null || t.TasksTaskAgents.Any(a => a.AgentId == agentId)))
                .Select(t => new TaskDTO
                {
                    Type = "agent",
                    Id = t.Id,
                    TaskSolutionTypeId = t.TaskSolutionTypeId,
                    CreatedById = t.CreatedBy,
                    Subject = t.Subject,
                    IsFinished = t.IsFinished,
                    SolutionHint = t.SolutionHint,
                    EncodedTicketId = t.EncodedTicketId,
                    Description = t.Description,
                    CreatedAt = t.CreatedAt,
                    FinishedAt = t.FinishedAt,
                    DueDate = t.DueDate,
                    EstimatedDuration = t.EstimatedDuration ?? 0,
                    StartedDate = t.StartedDate,
                    PlanId = t.PlanId,
                    Progress = t.Progress == null ? null : new TaskProgressDTO
                    {
                        Id = t.Progress.Id,
                        Name = _taskDB.TasksTaskProgressTranslations
                                .Where(tr => tr.ProgressTypeId == t.Progress.Id && tr.LanguageId == langId)
                                .Select(tr => tr.Name)
                                .FirstOrDefault() ?? t.Progress.Type
                    },
                    Priority = t.Priority == null ? null : new TaskPriorityDTO
                    {
                        Id = t.Priority.Id,
                        Name = _taskDB.TasksTaskPriorityTranslations
                                .Where(tr => tr.PriorityTypeId == t.Priority.Id && tr.LanguageId == langId)
                                .Select(tr => tr.Name)
                                .FirstOrDefault() ?? t.Priority.Type,
                        Color = t.Priority.Color
                    },
                    Solution = t.TasksTaskSolutionValue == null ? null : new TaskSolutionDTO
                    {
                        Id = t.TasksTaskSolutionValue.Id,
                        SolutionTypeId = t.TaskSolutionTypeId,
                        StringValue = t.TasksTaskSolutionValue.StringValue,
                        NumberValue = t.TasksTaskSolutionValue.NumberValue,
                        SignatureId = t.TasksTaskSolutionValue.FileId,
                        Attachments = t.TasksTaskAttachments.Where(ta => ta.IsSolution == true)
                                        .Select(att => new AttachmentDTO
                                        {
                                            Id = att.Id,
                                            UnitId = att.UnitId,
                                            Folder = att.Folder,
                                            Filename = att.Filename,
                                            Details = att.Details,
                                            UploadedDate = att.UploadedDate
                                        }).ToList()
                    },
                    Attachments = t.TasksTaskAttachments.Where(ta => ta.IsSolution != true)
                                        .Select(att => new AttachmentDTO
                                        {
                                            Id = att.Id,
                                            UnitId = att.UnitId,
                                            Folder = att.Folder,
                                            Filename = att.Filename,
                                            Details = att.Details,
                                            UploadedDate = att.UploadedDate
                                        }).ToList(),
                    IsOverdue = t.DueDate < DateTime.UtcNow
                });

            // Runs the whole projection as one database query. Because the query ends in a Select,
            // EF Core reads only what the projection names, so the Include calls above add no
            // data, and the translation lookups and attachment lists are translated into the SQL.
            // For example, with langId 2 and no language-2 row for progress 3, Name falls back to
            // Progress.Type. Attachments whose IsSolution is null count as ordinary ones.
            // IsOverdue is decided against the UTC time at which the query runs. Agents, Watchers
            // and Activities stay unset; only GetTaskById fills them.
            return await query.ToListAsync();
        }

        /// <summary>
        /// Unlike GetTasksDataSource, this does not exclude finished tasks. Each filter left null,
        /// or given as an empty array, drops out of the condition, and the due-date bounds are
        /// inclusive. isUrgent keeps only tasks already past their due date. The subject text
        /// matches anywhere in the task id written as text, in the subject or in the description,
        /// so "12" finds tasks 12, 112 and 1205 as well as any subject containing 12.
        /// </summary>
        public async Task<List<TaskDTO>> GetTasksList(TaskFilterDTO filters, int unitId, int langId)
        {

            // The filter values are captured in the expression and sent as query parameters, so
            // the null and length checks are decided by the database. Whether the text match
            // ignores case depends on the database collation.
            IQueryable<TasksTask> mainQuery = _taskDB.TasksTasks
             .AsNoTracking()
             .Where(t => t.UnitId == unitId &&
                   (filters.sourceTypeId == null || t.SourceTypeId == filters.sourceTypeId) &&
                   (filters.progressIds == null || filters.progressIds.Length == 0 || filters.progressIds.Contains(t.ProgressId)) &&
                   (filters.priorityIds == null || filters.priorityIds.Length == 0 || filters.priorityIds.Contains(t.PriorityId)) &&
                   (filters.typeIds == null || filters.typeIds.Length == 0 || filters.typeIds.Contains(t.TypeTypeId)) &&
                   (!filters.isUrgent || t.DueDate < DateTime.UtcNow) &&
                   (filters.fromDueDate == null || t.DueDate >= filters.fromDueDate) &&
                   (filters.toDueDate == null || t.DueDate <= filters.toDueDate) &&
                   (string.IsNullOrEmpty(filters.subject) ||
                       t.Id.ToString().Contains(filters.subject) ||
                       t.Subject.Contains(filters.subject) ||
                       t.Description.Contains(filters.subject))
            );

            // Added only when an agent is given; any of the task's agents matches.
            if (filters.agentIds?.Length > 0)
            {
                // Any listed agent qualifies, so a task assigned to agents 4 and 9 passes a filter
                // of [9, 12].
                mainQuery = mainQuery.Where(t => t.TasksTaskAgents.Any(a => filters.agentIds.Contains(a.AgentId)));
            }

            // Builds the same TaskDTO projection as GetTasksDataSource, with the same localized
            // names, split attachments and IsOverdue test, so both methods return rows of one
            // shape with Type set to agent.
            IQueryable<TaskDTO> query = mainQuery
                .Include(a => a.TasksTaskAgents)
                .Include(w => w.TasksTaskWatchers)
                .Include(ac => ac.TasksTaskActivities)
                .Include(p => p.Progress)
                .ThenInclude(t => t.TasksTaskProgressTranslations)
                .Include(p => p.Priority)
                .ThenInclude(t => t.TasksTaskPriorityTranslations)
                .Include(a => a.TasksTaskAttachments)
                .Include(s => s.TasksTaskSolutionValue)
                .Select(t => new TaskDTO
                {
                    Type = "agent",
                    Id = t.Id,
                    TaskSolutionTypeId = t.TaskSolutionTypeId,
                    CreatedById = t.CreatedBy,
                    Subject = t.Subject,
                    IsFinished = t.IsFinished,
                    SolutionHint = t.SolutionHint,
                    EncodedTicketId = t.EncodedTicketId,
                    Description = t.Description,
                    CreatedAt = t.CreatedAt,
                    FinishedAt = t.FinishedAt,
                    DueDate = t.DueDate,
                    EstimatedDuration = t.EstimatedDuration ?? 0,
                    StartedDate = t.StartedDate,
                    PlanId = t.PlanId,
                    Progress = t.Progress == null ? null : new TaskProgressDTO
                    {
                        Id = t.Progress.Id,
                        Name = _taskDB.TasksTaskProgressTranslations
                                .Where(tr => tr.ProgressTypeId == t.Progress.Id && tr.LanguageId == langId)
                                .Select(tr => tr.Name)
                                .FirstOrDefault() ?? t.Progress.Type
                    },
                    Priority = t.Priority == null ? null : new TaskPriorityDTO
                    {
                        Id = t.Priority.Id,
                        Name = _taskDB.TasksTaskPriorityTranslations
                                .Where(tr => tr.PriorityTypeId == t.Priority.Id && tr.LanguageId == langId)
                                .Select(tr => tr.Name)
                                .FirstOrDefault() ?? t.Priority.Type,
                        Color = t.Priority.Color
                    },
                    Solution = t.TasksTaskSolutionValue == null ? null : new TaskSolutionDTO
                    {
                        Id = t.TasksTaskSolutionValue.Id,
                        SolutionTypeId = t.TaskSolutionTypeId,
                        StringValue = t.TasksTaskSolutionValue.StringValue,
                        NumberValue = t.TasksTaskSolutionValue.NumberValue,
                        SignatureId = t.TasksTaskSolutionValue.FileId,
                        Attachments = t.TasksTaskAttachments.Where(ta => ta.IsSolution == true)
                                        .Select(att => new AttachmentDTO
                                        {
                                            Id = att.Id,
                                            UnitId = att.UnitId,
                                            Folder = att.Folder,
                                            Filename = att.Filename,
                                            Details = att.Details,
                                            UploadedDate = att.UploadedDate
                                        }).ToList()
                    },
                    Attachments = t.TasksTaskAttachments.Where(ta => ta.IsSolution != true)
                                        .Select(att => new AttachmentDTO
                                        {
                                            Id = att.Id,
                                            UnitId = att.UnitId,
                                            Folder = att.Folder,
                                            Filename = att.Filename,
                                            Details = att.Details,
                                            UploadedDate = att.UploadedDate
                                        }).ToList(),
                    IsOverdue = t.DueDate < DateTime.UtcNow
                });

           // Every row that passed the filters is loaded before any ordering. Sorting then happens
           // in memory on the DTOs, since GetOrderByFunc returns a plain delegate that EF Core
           // cannot turn into SQL. With no orderByColumn, rows stay in whatever order the database
           // returned them.
           var results = await query.ToListAsync();

            // Apply sorting based on the field
            if (!string.IsNullOrEmpty(filters.orderByColumn))
            {
                // Only an explicit false sorts descending; any other value sorts ascending. For
                // example, orderByColumn "PriorityId" with orderAsc false puts the highest
                // priority Id first and tasks with no priority last.
                if (filters.orderAsc == false)
                {
                    results = results.OrderByDescending(GetOrderByFunc(filters)).ToList();
                }
                else
                {
                    // The ascending branch uses the same key selector, so the same column names
                    // and DueDate fallback apply.
                    results = results.OrderBy(GetOrderByFunc(filters)).ToList();
                }
            }

            // The list is not paged; all filtered tasks come back in one list.
            return results;
        }

        /// <summary>
        /// Picks the sort key for orderByColumn. Any name other than PriorityId or ProgressId,
        /// including one with wrong case, sorts by DueDate. The keys are boxed to object so all
        /// three fit one delegate type and compare through their own IComparable; a task without
        /// the Priority or Progress chosen as key sorts as null, before the others.
        /// </summary>
        private static Func<TaskDTO, object?> GetOrderByFunc(TaskFilterDTO filters) =>
            filters.orderByColumn switch
            {
                "PriorityId" => ((TaskDTO a) => (object?)a.Priority?.Id),
                "ProgressId" => ((TaskDTO a) => (object?)a.Progress?.Id),
                _ => ((TaskDTO a) => (object)a.DueDate),
            };

        /// <summary>
        /// Returns null when no task has this id in this unit, so a task belonging to another unit
        /// looks the same as a missing one. It awaits two queries, users first and then the task.
        /// While building the DTO it then runs one synchronous translation query for progress and
        /// one for priority. Type is not set here, unlike in the list methods.
        /// </summary>
        public async Task<TaskDTO?> GetTaskById(int taskId, int unitId, int langId)
        {

            // Joins each user to its person row and keeps the unit's users. A user whose UnitId is
            // null is given 1 before the unit test, so such users count as members of unit 1 only.
            // The DTO's Id is the user's Id, which is what agent and watcher ids are looked up
            // against below.
            IQueryable<TaskAgentDTO> agentsQuery = _taskDB.UsersViews
            .Join(_taskDB.PersonsViews, u => u.PersonId, p => p.Id, (u, p) => new TaskAgentDTO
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
            }).Where(u => u.UnitId == unitId);


            // Keyed by user Id; ToDictionaryAsync throws if two joined rows share an Id.
            Dictionary<int, TaskAgentDTO> agentsDictionary = await agentsQuery.ToDictionaryAsync(a => a.Id);

            // Loads the full entity with its agents, watchers, activities, progress, priority,
            // attachments and solution value. Here the Include calls do matter, because the
            // mapping below reads those navigations from memory.
            var task = await _taskDB.TasksTasks.AsNoTracking()
                .Include(a => a.TasksTaskAgents)
                .Include(w => w.TasksTaskWatchers)
                .Include(ac => ac.TasksTaskActivities)
                .Include(p => p.Progress)
                .ThenInclude(t => t.TasksTaskProgressTranslations)
                .Include(p => p.Priority)
                .ThenInclude(t => t.TasksTaskPriorityTranslations)
                .Include(a => a.TasksTaskAttachments)
                .Include(s => s.TasksTaskSolutionValue)
                .Where(t => t.Id == taskId && t.UnitId == unitId)
                .FirstOrDefaultAsync();

            if (task == null)
            {
                return null;
            }

            // Built in memory from the loaded entity, unlike the list methods, which project in
            // the database. EstimatedDuration falls back to 0 when the column is null.
            var dto = new TaskDTO
            {
                Id = task.Id,
                TaskSolutionTypeId = task.TaskSolutionTypeId,
                CreatedById = task.CreatedBy,
                Subject = task.Subject,
                IsFinished = task.IsFinished,
                SolutionHint = task.SolutionHint,
                EncodedTicketId = task.EncodedTicketId,
                Description = task.Description,
                CreatedAt = task.CreatedAt,
                FinishedAt = task.FinishedAt,
                DueDate = task.DueDate,
                EstimatedDuration = task.EstimatedDuration ?? 0,
                StartedDate = task.StartedDate,
                PlanId = task.PlanId,
                Progress = task.Progress == null
                        ? null
                        : new TaskProgressDTO
                        {
                            Id = task.Progress.Id,
                            Name = _taskDB.TasksTaskProgressTranslations
                                .Where(tr => tr.ProgressTypeId == task.Progress.Id && tr.LanguageId == langId)
                                .Select(tr => tr.Name)
                                .FirstOrDefault() ?? task.Progress.Type
                        },
                Priority = task.Priority == null
                        ? null
                        : new TaskPriorityDTO
                        {
                            Id = task.Priority.Id,
                            Name = _taskDB.TasksTaskPriorityTranslations
                                .Where(tr => tr.PriorityTypeId == task.Priority.Id && tr.LanguageId == langId)
                                .Select(tr => tr.Name)
                                .FirstOrDefault() ?? task.Priority.Type,
                            Color = task.Priority.Color
                        },
                Agents = task.TasksTaskAgents.Any()
                        ? task.TasksTaskAgents
                            .Select(ta => ta.AgentId)
                            .Where(agentId => agentsDictionary.ContainsKey(agentId.Value))
                            .Select(agentId => agentsDictionary[agentId.Value])
                            .ToList()
                        : new List<TaskAgentDTO>(),
                Watchers = task.TasksTaskWatchers.Any()
                        ? task.TasksTaskWatchers
                            .Select(tw => tw.WatcherId)
                            .Where(watcherId => agentsDictionary.ContainsKey(watcherId.Value))
                            .Select(watcherId => agentsDictionary[watcherId.Value])
                            .ToList()
                        : new List<TaskAgentDTO>(),
                Activities = task.TasksTaskActivities.Any()
                        ? task.TasksTaskActivities
                            .Select(ac => new TaskActivityDTO
                            {
                                Id = ac.Id,
                                UnitId = ac.UnitId,
                                Description = ac.Description,
                                IsFinished = ac.IsFinished ?? false,
                                OrderIndex = ac.OrderIndex
                            })
                            .OrderBy(ac => ac.OrderIndex)
                            .ToList()
                        : new List<TaskActivityDTO>(),
                Solution = task.TasksTaskSolutionValue == null
                    ? null
                    : new TaskSolutionDTO
                    {
                        Id = task.TasksTaskSolutionValue.Id,
                        SolutionTypeId = task.TaskSolutionTypeId,
                        StringValue = task.TasksTaskSolutionValue.StringValue,
                        NumberValue = task.TasksTaskSolutionValue.NumberValue,
                        SignatureId = task.TasksTaskSolutionValue.FileId,
                        Attachments = task.TasksTaskAttachments
                            .Where(ta => ta.IsSolution == true)
                            .Select(att => new AttachmentDTO
                            {
                                Id = att.Id,
                                UnitId = att.UnitId,
                                Folder = att.Folder,
                                Filename = att.Filename,
                                Details = att.Details,
                                UploadedDate = att.UploadedDate
                            })
                            .ToList()
                    },
                Attachments = task.TasksTaskAttachments
                    .Where(ta => ta.IsSolution != true)
                    .Select(att => new AttachmentDTO
                    {
                        Id = att.Id,
                        UnitId = att.UnitId,
                        Folder = att.Folder,
                        Filename = att.Filename,
                        Details = att.Details,
                        UploadedDate = att.UploadedDate
                    })
                    .ToList()
            };
            // Agents and Watchers list only ids present in agentsDictionary, so an id of a user
            // from another unit, or one without a person row, is dropped silently. Activities come
            // sorted by OrderIndex, with IsFinished defaulting to false. Attachments go to
            // Solution.Attachments when IsSolution is true and to Attachments otherwise, including
            // when IsSolution is null.
            return dto;
        }
    }
}
