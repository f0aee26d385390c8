/*
 * Defines the tasks database as the services depend on it: one DbSet property for each set that
 * ApplicationDbContext exposes, plus Instance. Entities without a property here, such as priority
 * unit restrictions, user tasks and kanban types, are reached through navigations or through
 * Instance.
 */
using Microsoft.EntityFrameworkCore;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace PELVAVIOTasksDB.Models;

/// <summary>
/// The tasks database as the services see it; Instance is the context itself, for saving,
/// transactions and removing entities of any set.
/// </summary>
public interface IApplicationDbContext
{
    DbSet<TasksTask> TasksTasks { get; }
    DbSet<TasksTaskAgent> TasksTaskAgents { get; }
    DbSet<TasksTaskAgentInitial> TasksTaskAgentInitials { get; }
    DbSet<TasksTaskWatcher> TasksTaskWatchers { get; }
    DbSet<TasksTaskActivity> TasksTaskActivities { get; }
    DbSet<TasksTaskAttachment> TasksTaskAttachments { get; }
    DbSet<TasksTaskSolutionValue> TasksTaskSolutionValues { get; }
    DbSet<TasksTaskKanbanOrder> TasksTaskKanbanOrders { get; }
    DbSet<TasksTaskProgress> TasksTaskProgresses { get; }
    DbSet<TasksTaskProgressTranslation> TasksTaskProgressTranslations { get; }
    DbSet<TasksTaskPriority> TasksTaskPriorities { get; }
    DbSet<TasksTaskPriorityTranslation> TasksTaskPriorityTranslations { get; }
    DbSet<TasksTaskSolutionType> TasksTaskSolutionTypes { get; }
    DbSet<TasksTaskSolutionTypeTr> TasksTaskSolutionTypeTrs { get; }
    DbSet<TasksTaskTemplate> TasksTaskTemplates { get; }
    DbSet<TasksTaskTemplateCollection> TasksTaskTemplateCollections { get; }
    DbSet<TasksCalendarSubscription> TasksCalendarSubscriptions { get; }
    DbSet<TasksRole> TasksRoles { get; }
    DbSet<TasksPermission> TasksPermissions { get; }
    DbSet<TasksRolePermission> TasksRolePermissions { get; }
    DbSet<TasksUserRole> TasksUserRoles { get; }
    DbSet<UsersView> UsersViews { get; }
    DbSet<PersonsView> PersonsViews { get; }
    DbSet<UnitsView> UnitsViews { get; }
    DbSet<LanguagesView> LanguagesViews { get; }
    /// <summary>
    /// Instance exposes the DbContext itself, so Set&lt;T&gt;() and Entry() reach any mapped
    /// entity, including those with no property here.
    /// </summary>
    DbContext Instance { get; }
}
