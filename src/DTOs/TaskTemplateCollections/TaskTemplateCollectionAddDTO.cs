/*
 * Input shape for creating a named collection together with the new task templates it contains.
 */
using DordeTro.DTOs.TaskTemplates;

namespace DordeTro.DTOs.TaskTemplateCollections;

public class TaskTemplateCollectionAddDTO
{
    public required string Name { get; set; }
    public required List<TaskTemplateAddDTO> TaskTemplates { get; set; }
}
