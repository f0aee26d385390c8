/*
 * Places a task on the kanban board with a progress id and an order number.
 */
namespace DordeTro.DTOs.Tasks
{
    public class TaskKanbanOrderDTO
    {
        public int TaskId { get; set; }
        public int ProgressId { get; set; }
        public int OrderNumber { get; set; }
    }
}
