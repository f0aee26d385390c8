/*
 * Pairs a name with a count; the parameterless constructor gives an empty name and zero.
 */
namespace DordeTro.DTOs.Common.Dashboard;

public record NameWithCountDto(string Name, int Count)
{
    public NameWithCountDto() : this(string.Empty, 0) { }

    public int ProgressId { get; init; }
}
