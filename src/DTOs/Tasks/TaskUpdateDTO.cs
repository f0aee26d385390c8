/*
 * The request to change one task. It has the same members as TaskAddDTO, but each of them is
 * nullable, so any can be omitted.
 */
using System;
using System.Collections.Generic;

namespace DordeTro.DTOs.Tasks
{
    public class TaskUpdateDTO
    {
        /// <summary>
        /// Id is the only non-nullable member and picks the task to update.
        /// </summary>
        public int Id { get; set; }
        public int? TaskSolutionTypeId { get; set; }
        public List<TaskAgentDTO>? Agents { get; set; }
        public List<TaskAgentDTO>? Watchers { get; set; }
        public string? Subject { get; set; }
        public string? Description { get; set; }
        public string? SolutionHint { get; set; }
        public int? EstimatedDuration { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? StartedDate { get; set; }
        public List<TaskActivityDTO>? Activities { get; set; }
        public TaskProgressDTO? Progress { get; set; }
        public TaskPriorityDTO? Priority { get; set; }

    }
}
