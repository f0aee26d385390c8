/*
 * The full read model of a task: its own columns, solution type, agents, watchers, activities,
 * solution, attachments, progress and priority. TasksMapper.TicketTaskDTOProjection fills only the
 * task columns and the solution. The lists, Progress and Priority then stay null, and
 * EstimatedDuration and KanbanOrder stay 0.
 */
using System;
using System.Collections.Generic;
using DordeTro.DTOs.TaskSolutions;
using DordeTro.DTOs.TaskSolutionTypes;

namespace DordeTro.DTOs.Tasks
{
    public class TaskDTO
    {
        /// <summary>
        /// Which list the task comes from, such as "agent".
        /// </summary>
        public string? Type { get; set; }
        public int Id { get; set; }
        public int CreatedById { get; set; }
        public string Subject { get; set; }
        public bool IsFinished { get; set; }
        public string? SolutionHint { get; set; }
        public string? EncodedTicketId { get; set; }
        public string? Description { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? FinishedAt { get; set; }
        public DateTime? DueDate { get; set; }
        /// <summary>
        /// Non-nullable here, unlike in TaskAddDTO, so a missing duration reads as 0.
        /// </summary>
        public int EstimatedDuration { get; set; }
        public DateTime? StartedDate { get; set; }
        public int KanbanOrder { get; set; }

        public int TaskSolutionTypeId { get; set; }

        public TaskSolutionTypeDTO TaskSolutionType { get; set; }

        public List<TaskAgentDTO>? Agents { get; set; }

        public List<TaskAgentDTO>? Watchers { get; set; }

        public List<TaskActivityDTO>? Activities { get; set; }

        /// <summary>
        /// Null when the task has no solution value row; otherwise it holds the string, number or
        /// signature file id of that value.
        /// </summary>
        public TaskSolutionDTO? Solution { get; set; }

        public int? PlanId { get; set; }

        public List<AttachmentDTO>? Attachments { get; set; }

        public TaskProgressDTO? Progress { get; set; }

        public TaskPriorityDTO? Priority { get; set; }

        public bool IsOverdue { get; set; }





    }
}
