/*
 * Immutable input that identifies an existing task template by id for updating.
 */
namespace DordeTro.DTOs.TaskTemplates;

public record TaskTemplateUpsertDTO(
    int Id,
    string Subject,
    int TaskSolutionTypeId,
    string SolutionHint);
