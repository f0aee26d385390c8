/*
 * The request to create one task. Subject and TaskSolutionTypeId are non-nullable, and every other
 * member may be left out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DordeTro.DTOs.Tasks
{
    public class TaskAddDTO
    {
        public string Subject { get; set; }
        public int TaskSolutionTypeId { get; set; }
        /// <summary>
        /// Agents and Watchers share the TaskAgentDTO shape and are not copied by
        /// TasksMapper.ToEntity.
        /// </summary>
        public List<TaskAgentDTO>? Agents { get; set; }
        public List<TaskAgentDTO>? Watchers { get; set; }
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
