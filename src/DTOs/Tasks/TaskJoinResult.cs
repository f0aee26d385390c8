/*
 * One task row joined with an agent user and a person, all required; TicketTaskDTOProjection reads
 * only Task.
 */
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.DTOs.Tasks
{
    public class TaskJoinResult
    {
        public required TasksTask Task { get; set; }
        public required UsersView Agent { get; set; }
        public required PersonsView Person { get; set; }
    }
}
