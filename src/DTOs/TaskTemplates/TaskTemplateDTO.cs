/*
 * Read shape of a task template that pairs the solution type id with its resolved solution type,
 * whose name may be localized.
 */
using DordeTro.DTOs.TaskSolutionTypes;

namespace DordeTro.DTOs.TaskTemplates;

public class TaskTemplateDTO
{
    public required int Id { get; set; }
    public required string Subject { get; set; }
    public required int TaskSolutionTypeId { get; set; }
    public required string SolutionHint { get; set; }
    public required TaskSolutionTypeDTO TaskSolutionType { get; set; }
}
