/*
 * Declares the reference and setup entities of the tasks database: progress states, priorities,
 * solution types, templates grouped in collections, calendar subscriptions, and roles with their
 * permissions. Parent types hold collections of their translation or child rows. The children
 * point back through an id property (ProgressTypeId, PriorityTypeId, TaskSolutionTypeId,
 * TaskTemplateCollectionId), which ApplicationDbContext maps as the foreign key. Translations are
 * chosen by LanguageId, and seeded rows exist only for language 1 and unit 1.
 */
namespace PELVAVIOTasksDB.Models.ContextGeneral;

/// <summary>
/// A progress state, which is also a kanban column; ToUserId, FromUserId and ProgressType record
/// progress handed from one user to another.
/// </summary>
public class TasksTaskProgress
{
    /// <summary>
    /// Set by hand and never generated; the seeded values run from 0 to 4.
    /// </summary>
    public int Id { get; set; }
    public int? UnitId { get; set; }
    public string? Type { get; set; }
    public string? Name { get; set; }
    public string? NameAr { get; set; }
    public string? Color { get; set; }
    public string? IpAddress { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string? FromUserId { get; set; }
    public string? ToUserId { get; set; }
    public int? ProgressType { get; set; }

    /// <summary>
    /// Collections start as empty lists, so an entity loaded without Include shows no translations
    /// instead of null.
    /// </summary>
    public ICollection<TasksTaskProgressTranslation> TasksTaskProgressTranslations { get; set; } = new List<TasksTaskProgressTranslation>();
}

public class TasksTaskProgressTranslation
{
    public int Id { get; set; }
    /// <summary>
    /// Holds a TasksTaskProgress.Id, not a value of TasksTaskProgress.ProgressType.
    /// </summary>
    public int ProgressTypeId { get; set; }
    public int LanguageId { get; set; }
    public string? Name { get; set; }
}

public class TasksTaskPriority
{
    public int Id { get; set; }
    public int? UnitId { get; set; }
    public string? Type { get; set; }
    public string? Name { get; set; }
    public string? Color { get; set; }
    public string? IpAddress { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }

    public ICollection<TasksTaskPriorityTranslation> TasksTaskPriorityTranslations { get; set; } = new List<TasksTaskPriorityTranslation>();
    /// <summary>
    /// Rows keyed by PriorityId decide which units are offered this priority.
    /// </summary>
    public ICollection<TasksTaskPriorityUnitRestriction> UnitRestrictionRel { get; set; } = new List<TasksTaskPriorityUnitRestriction>();
}

public class TasksTaskPriorityTranslation
{
    public int Id { get; set; }
    /// <summary>
    /// Holds a TasksTaskPriority.Id.
    /// </summary>
    public int PriorityTypeId { get; set; }
    public int LanguageId { get; set; }
    public string? Name { get; set; }
}

/// <summary>
/// Offers a priority to a unit while IsActive.
/// </summary>
public class TasksTaskPriorityUnitRestriction
{
    public int Id { get; set; }
    public int PriorityId { get; set; }
    public int UnitId { get; set; }
    public bool? IsActive { get; set; }
}

public class TasksTaskSolutionType
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;

    public ICollection<TasksTaskSolutionTypeTr> TasksTaskSolutionTypeTrs { get; set; } = new List<TasksTaskSolutionTypeTr>();
}

public class TasksTaskSolutionTypeTr
{
    public int Id { get; set; }
    /// <summary>
    /// Holds a TasksTaskSolutionType.Id.
    /// </summary>
    public int TaskSolutionTypeId { get; set; }
    public int LanguageId { get; set; }
    public string? Name { get; set; }
}

public class TasksTaskTemplate
{
    public int Id { get; set; }
    public int UnitId { get; set; }
    public string Subject { get; set; } = string.Empty;
    public string SolutionHint { get; set; } = string.Empty;
    /// <summary>
    /// Non-nullable, and paired with the TaskSolutionType navigation, so EF makes this a required
    /// relationship by convention.
    /// </summary>
    public int TaskSolutionTypeId { get; set; }
    /// <summary>
    /// Null leaves the template outside any collection.
    /// </summary>
    public int? TaskTemplateCollectionId { get; set; }

    public TasksTaskSolutionType TaskSolutionType { get; set; } = null!;
}

public class TasksTaskTemplateCollection
{
    public int Id { get; set; }
    public int UnitId { get; set; }
    public string Name { get; set; } = string.Empty;

    public ICollection<TasksTaskTemplate> TasksTaskTemplates { get; set; } = new List<TasksTaskTemplate>();
}

public class TasksCalendarSubscription
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int UnitId { get; set; }
    public string Token { get; set; } = string.Empty;
    public string? CalendarName { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUsedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public bool IsActive { get; set; }
}

public class TasksRole
{
    public int Id { get; set; }
    public int UnitId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }

    public ICollection<TasksRolePermission> TasksRolePermissions { get; set; } = new List<TasksRolePermission>();
}

public class TasksPermission
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
}

public class TasksRolePermission
{
    public int Id { get; set; }
    /// <summary>
    /// EF finds RoleId and PermissionId by naming convention as the foreign keys of Role and
    /// Permission.
    /// </summary>
    public int RoleId { get; set; }
    public int PermissionId { get; set; }

    public TasksRole Role { get; set; } = null!;
    public TasksPermission Permission { get; set; } = null!;
}

public class TasksUserRole
{
    public int Id { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// RoleId is the foreign key of Role by the same convention.
    /// </summary>
    public int RoleId { get; set; }

    public TasksRole Role { get; set; } = null!;
}
