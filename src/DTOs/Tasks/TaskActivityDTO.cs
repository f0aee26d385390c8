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

    }
}
