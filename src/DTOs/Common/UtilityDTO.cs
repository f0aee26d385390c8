/*
 * A named item belonging to a unit, with its creation date.
 */
namespace DordeTro.DTOs.Common;

using System;

public class UtilityDTO
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int UnitId { get; set; }
    public DateTime CreationDate { get; set; }
}
