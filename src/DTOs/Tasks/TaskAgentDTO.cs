/*
 * Describes one user linked to a task as agent or watcher, with user and person ids, name, email,
 * language, and default department and position; every member except Id is optional.
 */
namespace DordeTro.DTOs.Tasks
{
    public class TaskAgentDTO
    {
        public int Id { get; set; }
        public int? UnitId { get; set; }
        public int? PersonId { get; set; }
        public string? userName { get; set; }
        public string? EmailAddress { get; set; }
        public bool? IsActive { get; set; }
        public int? LanguageId { get; set; }
        public int? defaultDepartmentId { get; set; }
        public int? DefaultPositionId { get; set; }

    }
}
