/*
 * The query options for a task list, covering paging, subject search, ordering, id filters, a due
 * date range and a ticket id. Every member is nullable except isUrgent, which is false when
 * absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DordeTro.DTOs.Tasks
{
    public class TaskFilterDTO
    {
        public int? page { get; set; }
        public int? limit { get; set; }
        public string? subject { get; set; }
        public bool? orderAsc { get; set; }
        public string? orderByColumn { get; set; }
        /// <summary>
        /// Arrays of nullable ints, so both the array and any single entry may be null.
        /// </summary>
        public int?[]? agentIds { get; set; }
        public int?[]? priorityIds { get; set; }
        public int?[]? progressIds { get; set; }
        public int?[]? typeIds { get; set; }
        public int? sourceTypeId { get; set; }
        /// <summary>
        /// Keeps only tasks whose due date has passed.
        /// </summary>
        public bool isUrgent { get; set; }
        public DateTime? fromDueDate { get; set; }
        public DateTime? toDueDate { get; set; }
        public string? ticketId { get; set; }
    }
}
