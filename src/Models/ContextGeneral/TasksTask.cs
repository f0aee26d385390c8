/*
 * Declares the task entity and the rows attached to it: agents with their initials, watchers,
 * activities, attachments, a solution value, kanban positions and linked people. TasksTask keeps
 * its own state (dates, IsFinished, PercentageProgress) beside the ids of its progress, priority
 * and solution type, with a navigation to each. Child rows point back through TaskId, which
 * ApplicationDbContext maps as the foreign key of each TasksTask collection. Several child rows
 * also carry a UnitId of their own alongside the task's.
 */
namespace PELVAVIOTasksDB.Models.ContextGeneral;

public class TasksTask
{
    public int Id { get; set; }
    public int UnitId { get; set; }
    public string Subject { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? SolutionHint { get; set; }
    /// <summary>
    /// Non-nullable foreign key to UsersView.Id through CreatedByUser, so the relationship is
    /// required.
    /// </summary>
    public int CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? StartedDate { get; set; }
    public DateTime? FinishedAt { get; set; }
    public bool IsFinished { get; set; }
    public int? EstimatedDuration { get; set; }
    /// <summary>
    /// Stored as a plain int; the model sets no range on it.
    /// </summary>
    public int PercentageProgress { get; set; }
    public int? PlanId { get; set; }
    public int? ProjectId { get; set; }
    public int? SourceTypeId { get; set; }
    public int? TypeTypeId { get; set; }
    public string? EncodedTicketId { get; set; }
    /// <summary>
    /// Must name an existing solution type row, such as the seeded 1 (File) or 2 (TaskAttachment).
    /// </summary>
    public int TaskSolutionTypeId { get; set; }
    /// <summary>
    /// ProgressId and PriorityId are nullable foreign keys by convention, matched to the Progress
    /// and Priority navigations.
    /// </summary>
    public int? ProgressId { get; set; }
    public int? PriorityId { get; set; }

    /// <summary>
    /// Filled only when loaded; null! only silences the nullable warning.
    /// </summary>
    public TasksTaskSolutionType TaskSolutionType { get; set; } = null!;
    public TasksTaskProgress? Progress { get; set; }
    public TasksTaskPriority? Priority { get; set; }
    public UsersView? CreatedByUser { get; set; }
    /// <summary>
    /// One-to-one, with the foreign key held by TasksTaskSolutionValue.TaskId.
    /// </summary>
    public TasksTaskSolutionValue? TasksTaskSolutionValue { get; set; }
    public ICollection<TasksTaskAgent> TasksTaskAgents { get; set; } = new List<TasksTaskAgent>();
    public ICollection<TasksTaskWatcher> TasksTaskWatchers { get; set; } = new List<TasksTaskWatcher>();
    public ICollection<TasksTaskActivity> TasksTaskActivities { get; set; } = new List<TasksTaskActivity>();
    public ICollection<TasksTaskAttachment> TasksTaskAttachments { get; set; } = new List<TasksTaskAttachment>();
    public ICollection<TasksTaskKanbanOrder> TasksTaskKanbanOrders { get; set; } = new List<TasksTaskKanbanOrder>();
    /// <summary>
    /// The people linked to the task, each with the kind of link (1 = created by).
    /// </summary>
    public ICollection<TasksUserTask> UserTasks { get; set; } = new List<TasksUserTask>();
}

public class TasksUserTask
{
    public int Id { get; set; }
    public int TaskId { get; set; }
    public int? PersonId { get; set; }
    /// <summary>
    /// Only TaskId is mapped as a foreign key; PersonId is a plain column.
    /// </summary>
    public int UserTaskTypeId { get; set; }
}

public class TasksTaskAgent
{
    public int Id { get; set; }
    /// <summary>
    /// The agent row stores its own UnitId, separate from the task's.
    /// </summary>
    public int UnitId { get; set; }
    public int TaskId { get; set; }
    /// <summary>
    /// Nullable, so Agent is an optional navigation to UsersView.
    /// </summary>
    public int? AgentId { get; set; }

    public UsersView? Agent { get; set; }
    public ICollection<TasksTaskAgentInitial> TasksTaskAgentInitials { get; set; } = new List<TasksTaskAgentInitial>();
}

public class TasksTaskAgentInitial
{
    public int Id { get; set; }
    /// <summary>
    /// Refers to TasksTaskAgent.Id, the agent row, not to a user.
    /// </summary>
    public int TaskAgentId { get; set; }
    /// <summary>
    /// A plain column; no relationship is mapped for it.
    /// </summary>
    public int? AssistanUserId { get; set; }
}

public class TasksTaskWatcher
{
    public int Id { get; set; }
    public int UnitId { get; set; }
    public int TaskId { get; set; }
    /// <summary>
    /// A plain column; no relationship to UsersView is mapped.
    /// </summary>
    public int? WatcherId { get; set; }
}

/// <summary>
/// A checklist step of a task, or a logged event on it (ActivityType, Status).
/// </summary>
public class TasksTaskActivity
{
    public int Id { get; set; }
    public int? UnitId { get; set; }
    public int TaskId { get; set; }
    public int? AgentId { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? AdditionalNotes { get; set; }
    /// <summary>
    /// Nullable here, unlike TasksTask.IsFinished, which is a plain bool.
    /// </summary>
    public bool? IsFinished { get; set; }
    public int? OrderIndex { get; set; }
    public int? SortOrder { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? StartedDate { get; set; }
    public DateTime? EndedDate { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? CreatedDate { get; set; }
    public int? ActivityType { get; set; }
    public string? ActivityDescriptionCode { get; set; }
    public int? Status { get; set; }
    public bool StarterList { get; set; }
    public int? StarterId { get; set; }
    public DateTime? At { get; set; }
    public bool? ModifiedContent { get; set; }
    public bool? Deleable { get; set; }
    public bool? Editable { get; set; }
}

public class TasksTaskAttachment
{
    public int Id { get; set; }
    public int UnitId { get; set; }
    public int TaskId { get; set; }
    public string? Folder { get; set; }
    public string Filename { get; set; } = string.Empty;
    public string? Details { get; set; }
    public int? UploadedBy { get; set; }
    public DateTime? UploadedDate { get; set; }
    /// <summary>
    /// IsSolution is nullable, while Deleted is a plain bool.
    /// </summary>
    public bool? IsSolution { get; set; }
    public bool Deleted { get; set; }
    public int? CreatorId { get; set; }
    public DateTime? CreatedAt { get; set; }
    public int? FileId { get; set; }
    public int? LatestCommentsFileId { get; set; }
    public int? CommentsCount { get; set; }
    public int? TaskActivityId { get; set; }
    public int? TaskSolutionId { get; set; }
}

public class TasksTaskSolutionValue
{
    public int Id { get; set; }
    public int TaskId { get; set; }
    /// <summary>
    /// All three value columns are nullable; in the example, a text solution is read back from
    /// StringValue.
    /// </summary>
    public string? StringValue { get; set; }
    public double? NumberValue { get; set; }
    public int? FileId { get; set; }
}

/// <summary>
/// A task's place in a kanban column (ProgressId), numbered from 0.
/// </summary>
public class TasksTaskKanbanOrder
{
    public int Id { get; set; }
    public int TaskId { get; set; }
    /// <summary>
    /// Names a progress column by TasksTaskProgress.Id, but no foreign key is mapped for it.
    /// </summary>
    public int ProgressId { get; set; }
    public int OrderNumber { get; set; }
    /// <summary>
    /// Nullable foreign key, found by convention from the TasksTaskKanbanType navigation name plus
    /// Id.
    /// </summary>
    public int? TasksTaskKanbanTypeId { get; set; }

    public TasksTaskKanbanType? TasksTaskKanbanType { get; set; }
}

public class TasksTaskKanbanType
{
    public int Id { get; set; }
    public int? UserId { get; set; }
}
