/*
 * Filters agents by an optional list of string identifiers.
 */
namespace DordeTro.DTOs.Common;

public class AgentFiltersDTO
{
    public string[]? Ids { get; set; }
}
