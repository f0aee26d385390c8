/*
 * Immutable input for a new task template, carrying no id or unit.
 */
namespace DordeTro.DTOs.TaskTemplates;

public record TaskTemplateAddDTO(
    string Subject,
    int TaskSolutionTypeId,
    string SolutionHint);
