/*
 * Read shape of a stored template collection, returning its id, name and the full template DTOs.
 */
using DordeTro.DTOs.TaskTemplates;

namespace DordeTro.DTOs.TaskTemplateCollections;

public class TaskTemplateCollectionDTO
{
    public required int Id { get; set; }
    public required string Name { get; set; }
    public required List<TaskTemplateDTO> TaskTemplates { get; set; }
}
