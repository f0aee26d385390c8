/*
 * A progress state with name, display color, IP address and timestamps; its shape matches
 * TaskPriorityDTO.
 */
namespace DordeTro.DTOs.Tasks
{
    public class TaskProgressDTO
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Color { get; set; }
        public string? IpAddress { get; set; }
        public DateTime? CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
