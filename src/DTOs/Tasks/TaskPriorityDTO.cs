/*
 * A priority level with name, display color, IP address and timestamps; its shape matches
 * TaskProgressDTO.
 */
namespace DordeTro.DTOs.Tasks
{
    public class TaskPriorityDTO
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Color { get; set; }
        public string? IpAddress { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
