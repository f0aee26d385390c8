using System.ComponentModel.DataAnnotations;

namespace DordeTro.DTOs.Tasks

{
    /// <summary>
    /// Task counts of one user: by creator (CreatedById, Count), by progress of the tasks linked to
    /// the user (UserId and the *TasksCount members), or handed from the asking user (Id, Name and
    /// the CountTask* members).
    /// </summary>
    public class UserTaskCountsDTO
    {
        public int CreatedById { get; set; }
        public string CreatedByUsername { get; set; }
        public int Count { get; set; }

        public int UserId { get; set; }
        public string? UserName { get; set; }
        public string? UserFullName { get; set; }
        public int TotalTasksCount { get; set; }
        public int NewTasksCount { get; set; }
        public int InProgressTasksCount { get; set; }
        public int PendingTasksCount { get; set; }
        public int DoneTasksCount { get; set; }

        public int Id { get; set; }
        public string? Name { get; set; }
        public int CountTaskMe { get; set; }
        public int CountTaskOfMeNotStarted { get; set; }
        public int CountTaskOfMeOnProgress { get; set; }
        public int CountTaskOfMeDone { get; set; }
        public int CountTaskOfMeDelayed { get; set; }
        public int CountTaskOfMeCanceled { get; set; }
    }
}
