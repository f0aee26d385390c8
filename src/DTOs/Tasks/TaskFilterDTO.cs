using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DordeTro.DTOs.Tasks
{
    /// <summary>
    /// Query-string filter for task lists; every field is optional.
    /// </summary>
    public class TaskFilterDTO
    {
        public int? page { get; set; }
        public int? limit { get; set; }
        public string? subject { get; set; }
        public bool? orderAsc { get; set; }
        public string? orderByColumn { get; set; }
        /// <summary>
        /// Ids come as strings, so they need parsing before use as numbers.
        /// </summary>
        public List<string>? agentIds { get; set; }
        public List<string>? priorityIds { get; set; }
        public List<string>? progressIds { get; set; }
        public DateTime? fromDueDate { get; set; }
        public DateTime? toDueDate { get; set; }
        public string? ticketId { get; set; }
    }
}
