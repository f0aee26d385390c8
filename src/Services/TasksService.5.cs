/*
 * Reads tasks from the task database context and turns each into a TaskDTO for one language, as
 * part of the TasksService class. Both public methods follow the same path: they run one
 * eager-loading query with split queries, then build a dictionary of the unit's users, then map
 * each loaded task. During mapping, translated names and activity starter ids are looked up with
 * further queries on the same context. Agents and watchers are resolved through the shared
 * dictionary. The dictionary is built only after the tasks are loaded, and the paged method
 * differs mainly in its selection, its kanban filter and its Skip/Take window.
 */
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Contexts;
using PELVAVIOTasksDB.Models.ContextGeneral;
using Microsoft.EntityFrameworkCore;
using Refit;
using DordeTro.DTOs.Tasks;
using Microsoft.Extensions.Primitives;
using Task = PELVAVIOTasksDB.Models.ContextGeneral.TasksTask;
using DordeTro.DTOs.TaskSolutionTypes;
using DordeTro.DTOs.TaskSolutions;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        /// <summary>
        /// Returns every task whose EncodedTicketId equals encodedTicketId or that has agentId
        /// among its agents, with no paging on the tasks themselves. agentId also picks which
        /// kanban board supplies KanbanOrder, and langId picks the translated names. unitId only
        /// decides which users can appear as agents or watchers, so an assigned agent outside that
        /// unit is left out of Agents.
        /// </summary>
        public async Task<List<TaskDTO>> ListTasks(ApplicationInfoDTO appInfo, int unitId, string encodedTicketId, int? agentId, int langId)
        {
            // The later OrderByDescending replaces the OrderBy, so the three activities with the
            // highest ids are loaded, and the mapping then re-sorts them ascending. For example,
            // activity ids 1 to 5 load 5, 4, 3 and are returned as 3, 4, 5. Attachments keep the
            // five lowest non-deleted ids. From 2, 4, 6, 8, 10, 12 only 2 to 10 load, so a
            // solution attachment with id 12 is missing from Solution.Attachments as well.
            // AsSplitQuery issues one SQL query per included collection, which avoids a single
            // join multiplied by every collection's rows.
            var tasks = _taskDB.TasksTasks
                .Where(task => task.EncodedTicketId == encodedTicketId || task.TasksTaskAgents.Any(agent => agent.AgentId == agentId))
                .Include(task => task.TaskSolutionType)
                    .ThenInclude(solType => solType.TasksTaskSolutionTypeTrs)
                .Include(task => task.Progress)
                    .ThenInclude(progress => progress.TasksTaskProgressTranslations)
                .Include(task => task.Priority )
                    .ThenInclude (priority => priority.TasksTaskPriorityTranslations)
                .Include(task => task.TasksTaskAgents)
                    .ThenInclude(taskAgent => taskAgent.TasksTaskAgentInitials)
                .Include(task => task.TasksTaskWatchers)
                .Include(task => task.TasksTaskSolutionValue)
                // The activities and the attachements have silent paginations, 3 activities and 5 attachments maximum
                .Include(task => task.TasksTaskActivities.OrderBy(taskActivity => taskActivity.Id).OrderByDescending(taskActivity => taskActivity.Id).Take(3))
                .Include(task => task.TasksTaskKanbanOrders.Where(kanban => kanban.TasksTaskKanbanType.UserId == agentId))
                .Include(task => task.TasksTaskAttachments.Where(taskAttachment => taskAttachment.Deleted == false).OrderBy(taskAttachment => taskAttachment.Id).Take(5))
                .AsSplitQuery()
                .ToList();

            // We need also to create a dictionary containing the agents
            Dictionary<int, TaskAgentDTO> agentsDictionary = await GetAgentsDictionary(appInfo, tasks, unitId, langId);
            // The name of a type, progress or priority is its langId translation, fetched by a
            // separate query for each task, or the untranslated value when there is none.
            return tasks.Select(t => new TaskDTO()
            {
                Id = t.Id,
                TaskSolutionTypeId = t.TaskSolutionTypeId,

                TaskSolutionType = t.TaskSolutionType != null ? new TaskSolutionTypeDTO { Id = t.TaskSolutionType.Id,
                    Name = _taskDB.TasksTaskSolutionTypeTrs.Where(tr=>tr.TaskSolutionTypeId==t.TaskSolutionType!.Id && tr.LanguageId == langId).Select(tr=>tr.Name).FirstOrDefault() ?? t.TaskSolutionType.Name,
                } : null,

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
                PlanId= t.PlanId,

                Progress = t.Progress != null ? new TaskProgressDTO { Id = t.Progress.Id,
                    Name = _taskDB.TasksTaskProgressTranslations.Where(tr=>tr.ProgressTypeId==t.Progress.Id && tr.LanguageId == langId).Select(tr=>tr.Name).FirstOrDefault() ?? t.Progress.Type
                } : null,

                Priority = t.Priority != null ? new TaskPriorityDTO {Id  = t.Priority.Id,
                Name = _taskDB.TasksTaskPriorityTranslations.Where(tr=>tr.PriorityTypeId==t.Priority.Id && tr.LanguageId == langId).Select(tr=>tr.Name).FirstOrDefault() ?? t.Priority.Type,
                Color=t.Priority.Color
                } : null,

                Agents = t.TasksTaskAgents.Any() ? t.TasksTaskAgents.Select(agent => agent.AgentId).Where(agentId=>agentsDictionary.ContainsKey(agentId!.Value)).Select(agentId=>agentsDictionary[agentId!.Value]).ToList() : new List<TaskAgentDTO>(),

                Watchers = t.TasksTaskWatchers.Any() ? t.TasksTaskWatchers.Select(watcher => watcher.WatcherId).Where(watcherId=>agentsDictionary.ContainsKey(watcherId!.Value)).Select(watcherId=>agentsDictionary[watcherId!.Value]).ToList() : new List<TaskAgentDTO>(),

                // If there are no activities we will put an empty list
                Activities = t.TasksTaskActivities.Any() ? t.TasksTaskActivities.Select(taskActivity => new TaskActivityDTO
                {
                    on = taskActivity.StarterList ? _taskDB.TasksTaskAgentInitials.FirstOrDefault(tai => tai.Id == taskActivity.StarterId)!.AssistanUserId : taskActivity.StarterId,
                    at = taskActivity.At,
                    ct = taskActivity.Description,
                    cm = taskActivity.ModifiedContent ?? false,
                    delable = taskActivity.Deleable ?? true,
                    edable = taskActivity.Editable ?? true,
                    st = taskActivity.StarterList,
                    Id = taskActivity.Id
                }).OrderBy(ta => ta.Id).ToList() : new List<TaskActivityDTO>(),

                Attachments = t.TasksTaskAttachments.Where(taskAttachment => taskAttachment.Deleted == false).Select(taskAttachment => new AttachmentDTO
                {
                    Id = taskAttachment.Id,
                    Filename = taskAttachment.Filename,
                    createdDate = taskAttachment.CreatedAt,
                    on = taskAttachment.CreatorId
                }).ToList(),

                KanbanOrder = t.TasksTaskKanbanOrders.Any() ? t.TasksTaskKanbanOrders.FirstOrDefault(kan=>kan.TaskId==t.Id).OrderNumber : 0,

                Solution = t.TasksTaskSolutionValue == null ? null : new TaskSolutionDTO
                {
                    Id = t.TasksTaskSolutionValue.Id,
                    SolutionTypeId = t.TaskSolutionTypeId,
                    StringValue = t.TasksTaskSolutionValue.StringValue,
                    NumberValue = t.TasksTaskSolutionValue.NumberValue,
                    SignatureId  =t.TasksTaskSolutionValue.FileId,
                    Attachments = t.TasksTaskAttachments.Where(att => att.IsSolution == true).Select(taskAttachment => new AttachmentDTO
                    {
                        Id = taskAttachment.Id,
                        Filename = taskAttachment.Filename,
                        createdDate = taskAttachment.CreatedAt,
                        on = taskAttachment.CreatorId
                    }).ToList()
                }

            }).ToList();
        }

        /// <summary>
        /// The unit's users, keyed by user id, to resolve the tasks' agents and watchers.
        /// </summary>
        private async Task<Dictionary<int, TaskAgentDTO>> GetAgentsDictionary(ApplicationInfoDTO appInfo, List<Task> tasks, int unitId, int langId)
        {
            // Loads the unit's users through GetTaskUsers and keys them by Id, which is the key
            // the mappers use for agent and watcher ids. If two users share an Id, ToDictionary
            // throws an ArgumentException and the whole listing fails. Users absent from this list
            // are not an error, because each mapper checks ContainsKey and simply skips such ids.
            return (await GetTaskUsers(unitId)).ToDictionary(a => a.Id);
        }

        /// <summary>
        /// Paged variant that selects only by filters.ticketId. filters.agentIds are used only to
        /// pick the kanban board order.
        /// </summary>
        public async Task<List<TaskDTO>> ListPaginationTasks(ApplicationInfoDTO appInfo, int unitId, TaskFilterDTO filters, int langId)
        {
            // Skip and Take apply to tasks, not to their included rows. With page 3 and limit 10,
            // the 21st to 30th matching tasks are returned, each still carrying at most 3
            // activities and 5 attachments.
            var tasks = _taskDB.TasksTasks
                .Where(task => task.EncodedTicketId == filters.ticketId)
                .Include(task => task.TaskSolutionType)
                    .ThenInclude(solType => solType.TasksTaskSolutionTypeTrs)
                .Include(task => task.Progress)
                    .ThenInclude(progress => progress.TasksTaskProgressTranslations)
                .Include(task => task.Priority)
                    .ThenInclude(priority => priority.TasksTaskPriorityTranslations)
                .Include(task => task.TasksTaskAgents)
                    .ThenInclude(taskAgent => taskAgent.TasksTaskAgentInitials)
                .Include(task => task.TasksTaskWatchers)
                .Include(task => task.TasksTaskSolutionValue)
                // The activities and the attachements have silent paginations, 3 activities and 5 attachments maximum
                .Include(task => task.TasksTaskActivities.OrderBy(taskActivity => taskActivity.Id).OrderByDescending(taskActivity => taskActivity.Id).Take(3))
                .Include(task => task.TasksTaskKanbanOrders.Where(kanban => (filters.agentIds ?? new int?[0]).Contains(kanban.TasksTaskKanbanType.UserId)))
                .Include(task => task.TasksTaskAttachments.Where(taskAttachment => taskAttachment.Deleted == false).OrderBy(taskAttachment => taskAttachment.Id).Take(5))
                .AsSplitQuery()
                .OrderBy(task => task.Id)
                .Skip(((filters.page ?? 1) - 1) * (filters.limit ?? 10))
                .Take(filters.limit ?? 10)
                .ToList();

            // We need also to create a dictionary containing the agents
            Dictionary<int, TaskAgentDTO> agentsDictionary = await GetAgentsDictionary(appInfo, tasks, unitId, langId);
            // Same mapping as ListTasks. Untranslated type, progress and priority keep their own
            // names, and each translated name costs one query per task. Agents and watchers missing
            // from the dictionary are omitted, and KanbanOrder defaults to 0 when filters.agentIds
            // have no order for the task.
            return tasks.Select(t => new TaskDTO()
            {
                Id = t.Id,
                TaskSolutionTypeId = t.TaskSolutionTypeId,

                TaskSolutionType = t.TaskSolutionType != null ? new TaskSolutionTypeDTO { Id = t.TaskSolutionType.Id,
                    Name = _taskDB.TasksTaskSolutionTypeTrs.Where(tr=>tr.TaskSolutionTypeId==t.TaskSolutionType!.Id && tr.LanguageId == langId).Select(tr=>tr.Name).FirstOrDefault() ?? t.TaskSolutionType.Name,
                } : null,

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

                Progress = t.Progress != null ? new TaskProgressDTO { Id = t.Progress.Id,
                    Name = _taskDB.TasksTaskProgressTranslations.Where(tr=>tr.ProgressTypeId==t.Progress.Id && tr.LanguageId == langId).Select(tr=>tr.Name).FirstOrDefault() ?? t.Progress.Type
                } : null,

                Priority = t.Priority != null ? new TaskPriorityDTO {Id  = t.Priority.Id,
                Name = _taskDB.TasksTaskPriorityTranslations.Where(tr=>tr.PriorityTypeId==t.Priority.Id && tr.LanguageId == langId).Select(tr=>tr.Name).FirstOrDefault() ?? t.Priority.Type,
                Color=t.Priority.Color
                } : null,

                Agents = t.TasksTaskAgents.Any() ? t.TasksTaskAgents.Select(agent => agent.AgentId).Where(agentId=>agentsDictionary.ContainsKey(agentId!.Value)).Select(agentId=>agentsDictionary[agentId!.Value]).ToList() : new List<TaskAgentDTO>(),

                Watchers = t.TasksTaskWatchers.Any() ? t.TasksTaskWatchers.Select(watcher => watcher.WatcherId).Where(watcherId=>agentsDictionary.ContainsKey(watcherId!.Value)).Select(watcherId=>agentsDictionary[watcherId!.Value]).ToList() : new List<TaskAgentDTO>(),

                // If there are no activities we will put an empty list
                Activities = t.TasksTaskActivities.Any() ? t.TasksTaskActivities.Select(taskActivity => new TaskActivityDTO
                {
                    on = taskActivity.StarterList ? _taskDB.TasksTaskAgentInitials.FirstOrDefault(tai => tai.Id == taskActivity.StarterId)!.AssistanUserId : taskActivity.StarterId,
                    at = taskActivity.At,
                    ct = taskActivity.Description,
                    cm = taskActivity.ModifiedContent ?? false,
                    delable = taskActivity.Deleable ?? true,
                    edable = taskActivity.Editable ?? true,
                    st = taskActivity.StarterList,
                    Id = taskActivity.Id
                }).OrderBy(ta => ta.Id).ToList() : new List<TaskActivityDTO>(),

                Attachments = t.TasksTaskAttachments.Where(taskAttachment => taskAttachment.Deleted == false).Select(taskAttachment => new AttachmentDTO
                {
                    Id = taskAttachment.Id,
                    Filename = taskAttachment.Filename,
                    createdDate = taskAttachment.CreatedAt,
                    on = taskAttachment.CreatorId
                }).ToList(),

                KanbanOrder = t.TasksTaskKanbanOrders.Any() ? t.TasksTaskKanbanOrders.FirstOrDefault(kan => kan.TaskId == t.Id).OrderNumber : 0,

                Solution = t.TasksTaskSolutionValue == null ? null : new TaskSolutionDTO
                {
                    Id = t.TasksTaskSolutionValue.Id,
                    SolutionTypeId = t.TaskSolutionTypeId,
                    StringValue = t.TasksTaskSolutionValue.StringValue,
                    NumberValue = t.TasksTaskSolutionValue.NumberValue,
                    SignatureId = t.TasksTaskSolutionValue.FileId,
                    Attachments = t.TasksTaskAttachments.Where(att => att.IsSolution == true).Select(taskAttachment => new AttachmentDTO
                    {
                        Id = taskAttachment.Id,
                        Filename = taskAttachment.Filename,
                        createdDate = taskAttachment.CreatedAt,
                        on = taskAttachment.CreatorId
                    }).ToList()
                }
            }).ToList();
        }
    }
}
