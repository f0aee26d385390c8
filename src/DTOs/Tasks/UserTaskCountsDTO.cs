using System.ComponentModel.DataAnnotations;

namespace DordeTro.DTOs.Tasks

{
    /// <summary>
    /// Number of tasks each creator has created.
    /// </summary>
    public class UserTaskCountsDTO
    {
        public required int CreatedById { get; set; }
        public required string CreatedByUsername { get; set; }
        public required int Count { get; set; }
    }
}
