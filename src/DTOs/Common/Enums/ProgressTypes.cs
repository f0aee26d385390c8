/*
 * Numbering starts at 1, so InProgress is 2, Completed is 3, and the default 0 names no member.
 */
namespace DordeTro.DTOs.Common.Enums;

public enum ProgressTypes
{
    Open=1,
    InProgress,
    Completed
}
