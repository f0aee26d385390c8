/*
 * Maps between task entities and task DTOs. TicketTaskDTOProjection and MapToTicketTaskDTO are
 * query-side projections, so they stay translatable and run when the query executes. The ToEntity
 * and ToEntities extensions build new, unfinished TasksTask entities from creation requests. These
 * stamp the caller's user id as creator, the given unit id, and a UTC creation time.
 */
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.DTOs.TaskSolutions;
using DordeTro.DTOs.TaskSolutionTypes;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Linq.Expressions;

namespace DordeTro.DTOs.Tasks
{
    public static class TasksMapper
    {

        /// <summary>
        /// Reads only x.Task, so the joined Agent and Person have no effect on the result. Solution
        /// is null when there is no solution value row, and its SolutionTypeId comes from the task
        /// itself.
        /// </summary>
        public static Expression<Func<TaskJoinResult, TaskDTO>> TicketTaskDTOProjection()
        {
            return x => new TaskDTO
            {
                Id = x.Task.Id,
                CreatedById = x.Task.CreatedBy,
                Subject = x.Task.Subject,
                SolutionHint = x.Task.SolutionHint,
                CreatedAt = x.Task.CreatedAt,
                IsFinished = x.Task.IsFinished,
                FinishedAt = x.Task.FinishedAt,
                DueDate = x.Task.DueDate,
                TaskSolutionTypeId = x.Task.TaskSolutionTypeId,
                EncodedTicketId = x.Task.EncodedTicketId,
                Description = x.Task.Description,
                Solution = x.Task.TasksTaskSolutionValue != null ? new TaskSolutionDTO
                {
                    Id = x.Task.TasksTaskSolutionValue.Id,
                    SolutionTypeId = x.Task.TaskSolutionTypeId,
                    StringValue = x.Task.TasksTaskSolutionValue.StringValue,
                    NumberValue = x.Task.TasksTaskSolutionValue.NumberValue,
                    SignatureId = x.Task.TasksTaskSolutionValue.FileId
                } : null,
            };
        }

        /// <summary>
        /// Projection of tasks to the flat ticket view, with the task's first agent.
        /// </summary>
        public static IQueryable<TicketTaskDTO> MapToTicketTaskDTO(IQueryable<TasksTask> tasks)
        {
            // With no agent, AgentId becomes 0 and AgentName becomes the empty string. No ordering
            // is applied, so which agent comes first is left to the database. TicketId and
            // TicketDescription are not set and stay null, and the query runs only when the caller
            // enumerates it.
            return tasks.Select(t => new TicketTaskDTO
            {
                Id = t.Id,
                TaskSolutionTypeId = t.TaskSolutionTypeId,
                AgentId = t.TasksTaskAgents.Select(a => a.AgentId).FirstOrDefault() ?? 0,
                AgentName = t.TasksTaskAgents.Select(a => a.Agent!.UserName).FirstOrDefault() ?? string.Empty,
                CreatedById = t.CreatedBy,
                Subject = t.Subject,
                CreatedAt = t.CreatedAt,
                IsFinished = t.IsFinished,
                SolutionHint = t.SolutionHint,
                EncodedTicketId = t.EncodedTicketId,
                FinishedAt = t.FinishedAt,
                DueDate = t.DueDate,
                Solution = t.TasksTaskSolutionValue != null ? new TaskSolutionDTO
                {
                    Id = t.TasksTaskSolutionValue.Id,
                    SolutionTypeId = t.TaskSolutionTypeId,
                    StringValue = t.TasksTaskSolutionValue.StringValue,
                    NumberValue = t.TasksTaskSolutionValue.NumberValue,
                    SignatureId = t.TasksTaskSolutionValue.FileId
                } : null,
            });
        }

        /// <summary>
        /// Copies only the subject, solution type, hint and due date. Description, duration, start
        /// date, agents, watchers, activities, progress and priority are not set here, and the
        /// ticket id is null unless one is passed.
        /// </summary>
        public static TasksTask ToEntity(this TaskAddDTO dto, int userId, int unitId, string? encodedTicketId = null)
        {
            return new TasksTask
            {
                EncodedTicketId = encodedTicketId,
                Subject = dto.Subject,
                IsFinished = false,
                TaskSolutionTypeId = dto.TaskSolutionTypeId,
                SolutionHint = dto.SolutionHint,
                DueDate = dto.DueDate,
                UnitId = unitId,
                CreatedBy = userId,
                CreatedAt = DateTime.UtcNow,

            };
        }


        /// <summary>
        /// Maps each request the same way ToEntity does, but without a ticket id. DateTime.UtcNow
        /// is read once per item, so the creation times may differ slightly within one batch, and
        /// an empty list gives an empty result.
        /// </summary>
        public static List<TasksTask> ToEntities(this TaskAddBatchDTO dto, int userId, int unitId)
        {
            return dto.Tasks.Select(entity => new TasksTask

            {
                TaskSolutionTypeId = entity.TaskSolutionTypeId,
                Subject = entity.Subject,
                DueDate = entity.DueDate,
                IsFinished = false,
                SolutionHint = entity.SolutionHint,
                CreatedAt = DateTime.UtcNow,
                CreatedBy = userId,
                UnitId = unitId
            }).ToList();
        }

        /// <summary>
        /// This overload puts the ticket id first and gives every task in the batch that same
        /// ticket id.
        /// </summary>
        public static List<TasksTask> ToEntities(this TaskAddBatchDTO dto, string encodedTicketId, int userId, int unitId)
        {
            return dto.Tasks.Select(x => new TasksTask
            {
                EncodedTicketId = encodedTicketId,
                TaskSolutionTypeId = x.TaskSolutionTypeId,
                Subject = x.Subject,
                DueDate = x.DueDate,
                IsFinished = false,
                SolutionHint = x.SolutionHint,
                CreatedAt = DateTime.UtcNow,
                CreatedBy = userId,
                UnitId = unitId

            }).ToList();
        }
    }
}
