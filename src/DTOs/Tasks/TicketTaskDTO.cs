/*
 * The flat row of the ticket task view built by TasksMapper.MapToTicketTaskDTO. The required
 * members must be set in every object initializer, while the ticket and solution fields may stay
 * null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using DordeTro.DTOs.TaskSolutions;
using DordeTro.DTOs.TaskSolutionTypes;

namespace DordeTro.DTOs.Tasks
{
    public class TicketTaskDTO
    {
        public required int Id { get; set; }
        public required int TaskSolutionTypeId { get; set; }
        /// <summary>
        /// This is 0 when the task has no agent, just as AgentName is then empty.
        /// </summary>
        public required int AgentId { get; set; }
        public required int CreatedById { get; set; }
        public required string AgentName { get; set; }
        public required string Subject { get; set; }
        public required DateTime CreatedAt { get; set; }
        public required bool IsFinished { get; set; }
        public required string? SolutionHint { get; set; }
        public int? TicketId { get; set; }
        public string? EncodedTicketId { get; set; }
        public string? TicketDescription { get; set; }
        public DateTime? FinishedAt { get; set; }
        public DateTime? DueDate { get; set; }
        public TaskSolutionDTO? Solution { get; set; }

    }

}
