/*
 * Maps a task solution type entity to a DTO whose name is taken from the translation for the
 * requested language when one exists.
 */
namespace DordeTro.DTOs.TaskSolutionTypes;

using PELVAVIOTasksDB.Models.ContextGeneral;

public static class Mapper
{
    /// <summary>
    /// The first translation row with a matching language id wins, and a matching row whose Name is
    /// null also falls back. For example, with languageId 2 and no row for 2, the result uses
    /// entity.Name.
    /// </summary>
    public static TaskSolutionTypeDTO ToDto(this TasksTaskSolutionType entity, int languageId)
        => new()
        {
            Id = entity.Id,
            Name = entity.TasksTaskSolutionTypeTrs
                       .Where(tr => tr.LanguageId == languageId)
                       .Select(tr => tr.Name)
                       .FirstOrDefault() // ← if nothing found for your language…
                   ?? entity.Name                  // ← …fall back to the base entity name
        };
}
public record TaskSolutionTypeDTO
{
    public required int Id { get; set; }
    public required string Name { get; set; }
}
