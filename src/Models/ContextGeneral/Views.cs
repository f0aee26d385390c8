/*
 * Declares the sign-in tables the tasks database reads: users, persons, units and languages.
 * ApplicationDbContext maps them with ids kept as given, and languages keyed by Code.
 */
namespace PELVAVIOTasksDB.Models.ContextGeneral;

// Sign-in data that another part of the product fills; mapped as plain tables.

public class UsersView
{
    public int Id { get; set; }
    /// <summary>
    /// Matches a PersonsView.Id by value only; no relationship is mapped.
    /// </summary>
    public int PersonId { get; set; }
    public int? UnitId { get; set; }
    public string? UserName { get; set; }
    public string? PersonName { get; set; }
    public string? EmailAddress { get; set; }
    public bool? IsActive { get; set; }
    public int? LanguageId { get; set; }
    public int? DefaultDepartmentId { get; set; }
    public int? DefaultPositionId { get; set; }
}

public class PersonsView
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
}

public class UnitsView
{
    public int Id { get; set; }
}

public class LanguagesView
{
    public int? Id { get; set; }
    public string Code { get; set; } = string.Empty;
}
