/*
 * Numbering starts at 1, so Normal is 2, High is 3, and the default 0 names no member.
 */
namespace DordeTro.DTOs.Common.Enums;

public enum PriorityTypes
{
    Low=1,
    Normal,
    High
}
