/*
 * Maps the tasks database for Entity Framework Core, with one DbSet per entity and Instance
 * returning the context itself for callers that go through IApplicationDbContext. OnModelCreating
 * ties each child collection of a task to its TaskId foreign key. It also links agents to their
 * users and initials, and links the translation, unit restriction and template rows to their
 * parents. It seeds fixed reference rows with HasData, which EnsureCreated inserts while it builds
 * the schema, so they exist before any task is added. The seeded ids are chosen to line up:
 * translations and unit restrictions point back at the progress, priority and solution type rows
 * by id.
 */
using Microsoft.EntityFrameworkCore;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;
using PELVAVIOTasksDB.Models.ContextGeneral.Enums;

namespace PELVAVIOTasksDB.Contexts;

/// <summary>
/// The tasks database on SQLite. Its caller creates it with Database.EnsureCreated().
/// </summary>
public class ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : DbContext(options), IApplicationDbContext
{
    /// <summary>
    /// Each property calls Set&lt;T&gt;() on every access, so the context keeps no set fields of
    /// its own.
    /// </summary>
    public DbSet<TasksTask> TasksTasks => Set<TasksTask>();
    public DbSet<TasksTaskAgent> TasksTaskAgents => Set<TasksTaskAgent>();
    public DbSet<TasksTaskAgentInitial> TasksTaskAgentInitials => Set<TasksTaskAgentInitial>();
    public DbSet<TasksTaskWatcher> TasksTaskWatchers => Set<TasksTaskWatcher>();
    public DbSet<TasksTaskActivity> TasksTaskActivities => Set<TasksTaskActivity>();
    public DbSet<TasksTaskAttachment> TasksTaskAttachments => Set<TasksTaskAttachment>();
    public DbSet<TasksTaskSolutionValue> TasksTaskSolutionValues => Set<TasksTaskSolutionValue>();
    public DbSet<TasksTaskKanbanOrder> TasksTaskKanbanOrders => Set<TasksTaskKanbanOrder>();
    public DbSet<TasksTaskProgress> TasksTaskProgresses => Set<TasksTaskProgress>();
    public DbSet<TasksTaskProgressTranslation> TasksTaskProgressTranslations => Set<TasksTaskProgressTranslation>();
    public DbSet<TasksTaskPriority> TasksTaskPriorities => Set<TasksTaskPriority>();
    public DbSet<TasksTaskPriorityTranslation> TasksTaskPriorityTranslations => Set<TasksTaskPriorityTranslation>();
    public DbSet<TasksTaskSolutionType> TasksTaskSolutionTypes => Set<TasksTaskSolutionType>();
    public DbSet<TasksTaskSolutionTypeTr> TasksTaskSolutionTypeTrs => Set<TasksTaskSolutionTypeTr>();
    public DbSet<TasksTaskTemplate> TasksTaskTemplates => Set<TasksTaskTemplate>();
    public DbSet<TasksTaskTemplateCollection> TasksTaskTemplateCollections => Set<TasksTaskTemplateCollection>();
    public DbSet<TasksCalendarSubscription> TasksCalendarSubscriptions => Set<TasksCalendarSubscription>();
    public DbSet<TasksRole> TasksRoles => Set<TasksRole>();
    public DbSet<TasksPermission> TasksPermissions => Set<TasksPermission>();
    public DbSet<TasksRolePermission> TasksRolePermissions => Set<TasksRolePermission>();
    public DbSet<TasksUserRole> TasksUserRoles => Set<TasksUserRole>();
    public DbSet<UsersView> UsersViews => Set<UsersView>();
    public DbSet<PersonsView> PersonsViews => Set<PersonsView>();
    public DbSet<UnitsView> UnitsViews => Set<UnitsView>();
    public DbSet<LanguagesView> LanguagesViews => Set<LanguagesView>();
    public DbContext Instance => this;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<TasksTask>(e =>
        {
            // WithMany() has no inverse navigation on UsersView. Because CreatedBy is a
            // non-nullable int, EF treats this as a required relationship to a user row.
            e.HasOne(t => t.CreatedByUser).WithMany().HasForeignKey(t => t.CreatedBy);
            // This is a one-to-one relationship with the foreign key on the value side. EF puts a
            // unique index on TasksTaskSolutionValue.TaskId, so a task has at most one solution
            // value row.
            e.HasOne(t => t.TasksTaskSolutionValue).WithOne().HasForeignKey<TasksTaskSolutionValue>(v => v.TaskId);
            // The children have no navigation back to the task. They carry only TaskId, which is
            // mapped here as the foreign key of each collection.
            e.HasMany(t => t.TasksTaskAgents).WithOne().HasForeignKey(a => a.TaskId);
            e.HasMany(t => t.TasksTaskWatchers).WithOne().HasForeignKey(w => w.TaskId);
            e.HasMany(t => t.TasksTaskActivities).WithOne().HasForeignKey(a => a.TaskId);
            e.HasMany(t => t.TasksTaskAttachments).WithOne().HasForeignKey(a => a.TaskId);
            e.HasMany(t => t.TasksTaskKanbanOrders).WithOne().HasForeignKey(k => k.TaskId);
            // TasksUserTask has no DbSet, so it enters the model only through this navigation.
            e.HasMany(t => t.UserTasks).WithOne().HasForeignKey(u => u.TaskId);
        });
        modelBuilder.Entity<TasksTaskAgent>(e =>
        {
            // AgentId is nullable, so an agent row may exist without a linked user.
            e.HasOne(a => a.Agent).WithMany().HasForeignKey(a => a.AgentId);
            // TaskAgentId holds the agent row's own Id, not the user id in AgentId.
            e.HasMany(a => a.TasksTaskAgentInitials).WithOne().HasForeignKey(i => i.TaskAgentId);
        });
        // These children have no navigation to their parent, so HasOne<T>() is given only the
        // type.
        modelBuilder.Entity<TasksTaskSolutionTypeTr>().HasOne<TasksTaskSolutionType>().WithMany(t => t.TasksTaskSolutionTypeTrs).HasForeignKey(t => t.TaskSolutionTypeId);
        modelBuilder.Entity<TasksTaskProgressTranslation>().HasOne<TasksTaskProgress>().WithMany(p => p.TasksTaskProgressTranslations).HasForeignKey(t => t.ProgressTypeId);
        modelBuilder.Entity<TasksTaskPriorityTranslation>().HasOne<TasksTaskPriority>().WithMany(p => p.TasksTaskPriorityTranslations).HasForeignKey(t => t.PriorityTypeId);
        // TasksTaskPriorityUnitRestriction has no DbSet, and this line is what adds it to the
        // model.
        modelBuilder.Entity<TasksTaskPriorityUnitRestriction>().HasOne<TasksTaskPriority>().WithMany(p => p.UnitRestrictionRel).HasForeignKey(r => r.PriorityId);
        // TaskTemplateCollectionId is nullable, so a template may belong to no collection.
        modelBuilder.Entity<TasksTaskTemplate>().HasOne<TasksTaskTemplateCollection>().WithMany(c => c.TasksTaskTemplates).HasForeignKey(t => t.TaskTemplateCollectionId);
        // The database never generates progress ids, so the rows keep the fixed ids the services
        // rely on, including 0.
        modelBuilder.Entity<TasksTaskProgress>().Property(p => p.Id).ValueGeneratedNever();
        // The user, person and unit rows keep the ids they are inserted with instead of getting
        // ids from SQLite.
        modelBuilder.Entity<UsersView>().Property(u => u.Id).ValueGeneratedNever();
        modelBuilder.Entity<PersonsView>().Property(p => p.Id).ValueGeneratedNever();
        modelBuilder.Entity<UnitsView>().Property(u => u.Id).ValueGeneratedNever();
        // The key is Code because Id is nullable and cannot serve as a key.
        modelBuilder.Entity<LanguagesView>().HasKey(l => l.Code);

        // Reference rows whose ids the services fix: progress 0 to 4 (3 is done), priority 1 as
        // the default, and the solution types that finishing stores files for.
        TasksTaskProgress[] progresses =
        [
            new TasksTaskProgress { Id = 0, UnitId = 1, Type = "Unknown", Name = "Unknown", NameAr = "غير معروف" },
            new TasksTaskProgress { Id = 1, UnitId = 1, Type = "Open", Name = "Open", NameAr = "مفتوحة" },
            new TasksTaskProgress { Id = 2, UnitId = 1, Type = "InProgress", Name = "In progress", NameAr = "قيد التنفيذ" },
            new TasksTaskProgress { Id = 3, UnitId = 1, Type = "Done", Name = "Done", NameAr = "منجزة" },
            new TasksTaskProgress { Id = 4, UnitId = 1, Type = "Pending", Name = "Pending", NameAr = "معلقة" },
        ];
        TasksTaskPriority[] priorities =
        [
            new TasksTaskPriority { Id = 1, UnitId = 1, Type = "Low", Name = "Low" },
            new TasksTaskPriority { Id = 2, UnitId = 1, Type = "Normal", Name = "Normal" },
            new TasksTaskPriority { Id = 3, UnitId = 1, Type = "High", Name = "High" },
        ];
        // The ids come from the enum: File is 1 and TaskAttachment is 2. Names come from nameof,
        // so they read "File" and "TaskAttachment".
        TasksTaskSolutionType[] solutionTypes =
        [
            new TasksTaskSolutionType { Id = (int)ETasksSolutionType.File, Name = nameof(ETasksSolutionType.File) },
            new TasksTaskSolutionType { Id = (int)ETasksSolutionType.TaskAttachment, Name = nameof(ETasksSolutionType.TaskAttachment) },
        ];
        // Every HasData row must carry its key value. The same arrays feed the translation and
        // restriction seeds below, so their ids stay in step.
        modelBuilder.Entity<TasksTaskProgress>().HasData(progresses);
        modelBuilder.Entity<TasksTaskPriority>().HasData(priorities);
        modelBuilder.Entity<TasksTaskSolutionType>().HasData(solutionTypes);

        // Their names in language 1, the language GetLanguageId falls back to, and every priority
        // offered to unit 1.
        modelBuilder.Entity<TasksTaskProgressTranslation>().HasData(progresses.Select(p =>
            new TasksTaskProgressTranslation { Id = p.Id + 1, ProgressTypeId = p.Id, LanguageId = 1, Name = p.Name }));
        // Progress translations above take Id = p.Id + 1 because progress ids start at 0. This
        // gives translation ids 1 to 5: progress 0 gets 1 and progress 4 gets 5. Priorities start
        // at 1, so their translations reuse the priority id.
        modelBuilder.Entity<TasksTaskPriorityTranslation>().HasData(priorities.Select(p =>
            new TasksTaskPriorityTranslation { Id = p.Id, PriorityTypeId = p.Id, LanguageId = 1, Name = p.Name }));
        modelBuilder.Entity<TasksTaskSolutionTypeTr>().HasData(solutionTypes.Select(t =>
            new TasksTaskSolutionTypeTr { Id = t.Id, TaskSolutionTypeId = t.Id, LanguageId = 1, Name = t.Name }));
        // Each seeded priority gets one active restriction row for unit 1. No other unit receives
        // one.
        modelBuilder.Entity<TasksTaskPriorityUnitRestriction>().HasData(priorities.Select(p =>
            new TasksTaskPriorityUnitRestriction { Id = p.Id, PriorityId = p.Id, UnitId = 1, IsActive = true }));
    }
}
