/*
 * Counts one unit's tasks per month over a date range, and maps a task entity with its related
 * rows into a TaskDTO. The count method runs one grouped database query, then steps month by month
 * from the start month to the end month so that months without tasks still appear with a zero
 * count. The mapper copies scalar fields and resolves agent and watcher ids through a
 * caller-supplied dictionary. It looks up language-specific names for solution type, progress and
 * priority with separate queries on _taskDB, falling back to the entity's own name.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using DordeTro.DTOs.Common.Dashboard;
using DordeTro.DTOs.Tasks;
using DordeTro.DTOs.TaskSolutions;
using DordeTro.DTOs.TaskSolutionTypes;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.Services;

public partial class TasksService : ITasksService
{

    public async Task<List<NameWithCountDto>?> GetUnitYearTasksCountAsync(int unitId, DateTime startDate, DateTime endDate)
    {
        // The date filter is half-open, so tasks created exactly at endDate are excluded. Grouping
        // and counting run in the database, and each group is labelled "yyyy-MM": year 2024, month
        // 3 gives "2024-03".
        var taskGroups = await _taskDB.TasksTasks
            .AsNoTracking()
            .Where(x => x.UnitId == unitId && x.CreatedAt >= startDate && x.CreatedAt < endDate)
            .GroupBy(t => new { Year = t.CreatedAt.Year, Month = t.CreatedAt.Month })
            .OrderBy(g => g.Key.Year)
            .ThenBy(g => g.Key.Month)
            .Select(g => new NameWithCountDto(
                string.Format("{0}-{1:D2}", g.Key.Year, g.Key.Month),
                g.Count()))
            .ToListAsync();
        
        var result = new List<NameWithCountDto>();
    
        // Both bounds are cut to the first of their month so the loop steps in whole months
        // whatever the day. Example: startDate 2024-01-15 and endDate 2024-03-01 give 2024-01,
        // 2024-02 and 2024-03. The last has count 0 because the query stopped before March 1.
        var current = new DateTime(startDate.Year, startDate.Month, 1);
        var end = new DateTime(endDate.Year, endDate.Month, 1);

        while (current <= end)
        {
            var monthName = $"{current.Year}-{current.Month:D2}";
            // This label must match the query's format string exactly, otherwise no group is found
            // and every month reads zero. The lookup scans the grouped list once per month.
            var entry = taskGroups.FirstOrDefault(g => g.Name == monthName);

            // A month missing from the query result gets a zero entry, so the list holds one item
            // per calendar month from start to end, in order.
            result.Add(entry ?? new NameWithCountDto(monthName, 0));
            
            current = current.AddMonths(1);
        }

        return result;
    }
    /// <summary>
    /// Each call can issue up to three extra queries for translated names, one each for a non-null
    /// solution type, progress and priority. When no row exists for langId, the entity's Name or
    /// Type is used instead. Agents and watchers whose id is not a key of agentsDictionary are
    /// dropped. KanbanOrder takes the first order row, or 0 if there is none. Attachments with
    /// IsSolution exactly true go under Solution. All others, whether false or null, go under the
    /// task's Attachments, so no attachment appears in both lists. Activities are sorted by
    /// SortOrder, and a missing IsFinished becomes false.
    /// </summary>
    private TaskDTO Map(TasksTask t, int langId, Dictionary<int, TaskAgentDTO> agentsDictionary) => new()
    {
        Id = t.Id,
        TaskSolutionTypeId = t.TaskSolutionTypeId,
        TaskSolutionType = t.TaskSolutionType == null
            ? null
            : new TaskSolutionTypeDTO
            {
                Id = t.TaskSolutionType.Id,
                Name = _taskDB.TasksTaskSolutionTypeTrs
                           .Where(tr => tr.TaskSolutionTypeId == t.TaskSolutionType.Id && tr.LanguageId == langId)
                           .Select(tr => tr.Name)
                           .FirstOrDefault()
                       ?? t.TaskSolutionType.Name
            },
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
        KanbanOrder = t.TasksTaskKanbanOrders.FirstOrDefault()?.OrderNumber ?? 0,
        Progress = t.Progress == null
            ? null
            : new TaskProgressDTO
            {
                Id = t.Progress.Id,
                Name = _taskDB.TasksTaskProgressTranslations
                           .Where(tr => tr.ProgressTypeId == t.Progress.Id && tr.LanguageId == langId)
                           .Select(tr => tr.Name)
                           .FirstOrDefault()
                       ?? t.Progress.Type
            },
        Priority = t.Priority == null
            ? null
            : new TaskPriorityDTO
            {
                Id = t.Priority.Id,
                Name = _taskDB.TasksTaskPriorityTranslations
                           .Where(tr => tr.PriorityTypeId == t.Priority.Id && tr.LanguageId == langId)
                           .Select(tr => tr.Name)
                           .FirstOrDefault()
                       ?? t.Priority.Type,
                Color = t.Priority.Color
            },
        Agents = t.TasksTaskAgents.Any()
            ? t.TasksTaskAgents
                .Select(a => a.AgentId)
                .Where(agentId => agentsDictionary.ContainsKey(agentId!.Value))
                .Select(agentId => agentsDictionary[agentId!.Value])
                .ToList()
            : new List<TaskAgentDTO>(),
        Watchers = t.TasksTaskWatchers.Any()
            ? t.TasksTaskWatchers
                .Select(a => a.WatcherId)
                .Where(watcherId => agentsDictionary.ContainsKey(watcherId!.Value))
                .Select(watcherId =>agentsDictionary[watcherId!.Value])
                .ToList()
            : new List<TaskAgentDTO>(),
        Activities = t.TasksTaskActivities.Any()
            ? t.TasksTaskActivities.Select(a => new TaskActivityDTO
                {
                    Id = a.Id,
                    TaskId = a.TaskId,
                    AgentId = a.AgentId,
                    DueDate = a.DueDate,
                    Title = a.Title,
                    StartedDate = a.StartedDate,
                    EndedDate = a.EndedDate,
                    Description = a.Description,
                    IsFinished = a.IsFinished ?? false,
                    CreatedDate = a.CreatedDate,
                    AdditionalNotes = a.AdditionalNotes,
                    SortOrder = a.SortOrder,
                    CreatedBy = a.CreatedBy
                })
                .OrderBy(a=>a.SortOrder)
                .ToList()
            : new List<TaskActivityDTO>(),
        Attachments = t.TasksTaskAttachments
            .Where(att => att.IsSolution != true)
            .Select(att => new AttachmentDTO
            {
                Id = att.Id,
                FileId = att.FileId,
                LatestCommentsFileId = att.LatestCommentsFileId,
                CommentsCount = att.CommentsCount,
                TaskActivityId = att.TaskActivityId,
                TaskSolutionId = att.TaskSolutionId
            }).ToList(),
        Solution = t.TasksTaskSolutionValue ==null ? null: new TaskSolutionDTO
        {
            Id = t.TasksTaskSolutionValue.Id,
            SolutionTypeId = t.TaskSolutionTypeId,
            StringValue = t.TasksTaskSolutionValue.StringValue,
            NumberValue =  t.TasksTaskSolutionValue.NumberValue,
            SignatureId = t.TasksTaskSolutionValue.FileId,
            Attachments =  t.TasksTaskAttachments
                .Where(att => att.IsSolution == true)
                .Select(att => new AttachmentDTO
                {
                    Id = att.Id,
                    FileId = att.FileId,
                    LatestCommentsFileId = att.LatestCommentsFileId,
                    CommentsCount = att.CommentsCount,
                    TaskActivityId = att.TaskActivityId,
                    TaskSolutionId = att.TaskSolutionId
                }).ToList(),
        }
    };
}
