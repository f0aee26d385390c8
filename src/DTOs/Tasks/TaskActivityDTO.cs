using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace DordeTro.DTOs.Tasks
{
    /// <summary>
    /// A checklist step within a task; OrderIndex gives its position when set.
    /// </summary>
    public class TaskActivityDTO
    {
        public int Id { get; set; }
        public int? UnitId { get; set; }
        public string? Description { get; set; }
        public bool IsFinished { get; set; }
        public int? OrderIndex { get; set; }
        public int TaskId { get; set; }
        public int? AgentId { get; set; }
        public string? Title { get; set; }
        public string? AdditionalNotes { get; set; }
        public int? SortOrder { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? StartedDate { get; set; }
        public DateTime? EndedDate { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// As a message: who started it (on), when (at), its text (ct), whether it was modified
        /// (cm), may be deleted or edited, and whether it started from a list (st).
        /// </summary>
        public int? on { get; set; }
        public DateTime? at { get; set; }
        public string? ct { get; set; }
        public bool cm { get; set; }
        public bool delable { get; set; }
        public bool edable { get; set; }
        public bool st { get; set; }

    }
}
