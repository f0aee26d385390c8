/*
 * The update request for one template collection: its Id, new Name and template upserts, all
 * required when the object is created.
 */
using DordeTro.DTOs.TaskTemplates;

namespace DordeTro.DTOs.TaskTemplateCollections
{
    public class TaskTemplateCollectionUpdateDTO
    {
        public required int Id { get; set; }
        public required string Name { get; set; }

        public required List<TaskTemplateUpsertDTO> TaskTemplates { get; set; }
    }
}
