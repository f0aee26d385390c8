/*
 * Declares the task service contract: creating, editing, finishing and deleting tasks,
 * attachments, kanban order, progress and priority lookups, and dashboard counts. Most members are
 * asynchronous. A few return IQueryable so callers can compose further query operators. Many take
 * a unitId alongside the identifiers, and GetLanguageId maps a language code to the langId that
 * other members take.
 */
using Microsoft.AspNetCore.Http;
using PELVAVIOAuthService.Results;
using DordeTro.DTOs.Common.Dashboard;
using DordeTro.DTOs.TaskSolutionTypes;
using DordeTro.DTOs.Tasks;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.Interfaces
{
    public interface ITasksService
    {
        #region Functionalities Related To Conversation Stream
        Task<IEnumerable<TaskSolutionTypeDTO>> GetSolutionTypesAsync(int languageId);
        /// <summary>
        /// Despite the Async suffix this returns an IQueryable rather than a Task, so there is
        /// nothing to await; callers can append Where, OrderBy or paging before enumerating it.
        /// </summary>
        IQueryable<TicketTaskDTO> GetTasksForTicketAsync(string encodedTicketId);
        /// <summary>
        /// createdById is nullable, so callers may pass null for it.
        /// </summary>
        IQueryable<TaskDTO> GetTasksForUserQueryable(int userId, int unitId, bool showOnlyInProgress, int? createdById);
        /// <summary>
        /// The compiler chooses among the four FinishTaskAsync overloads from the arguments after
        /// taskId: none, a double, a string, or a list of IFormFile with unitId and userId.
        /// </summary>
        Task<Result> FinishTaskAsync(int taskId);
        Task<Result> FinishTaskAsync(int taskId, double number);
        Task<Result> FinishTaskAsync(int taskId, string text);
        Task<Result> FinishTaskAsync(int taskId, List<IFormFile> files, int unitId, int userId);
        Task<bool> ReopenTaskAsync(int taskId, int unitId, int? progressId = null);
        Task<Result> AddBatch(List<TasksTask> tasks);
        Task<List<UserTaskCountsDTO>> GetUserTasksGroupedByCreatorAsync(int userId, int unitId);
        #endregion
        #region Functionalities Related To Task Dashboard
        IQueryable<TicketTaskDTO> GetTasksQueryable(int unitId);
        Task<Result<int>> GetCurrentUserTasksCount(int userId, int unitId);
        /// <summary>
        /// When a call goes through ITasksService, the compiler takes the default top of 5 from
        /// this declaration, whatever default the implementing class declares; the same holds for
        /// GetNameWithCountGroupBy, whose default is 10.
        /// </summary>
        Task<List<NameWithCountDto>> DashboardTasksPerAgent(DateTime startDate, DateTime endDate, int unitId, int top = 5);
        Task<List<NameWithCountDto>> DashboardOverdueTasksPerAgent(DateTime startDate, DateTime endDate, int unitId, int top = 5);
        Task<Result<TicketTaskDTO>> GetByIdAsync(int taskId);
        Task<List<NameWithCountDto>> DashboardGetTasksByMonthAsync(DateTime startDate, DateTime endDate, int unitId);
        Task<int> DashboardNumberOfOverdueTasks(DateTime startDate, DateTime endDate, int unitId);
        Task<int> DashboardNumberOfFinishedTasks(DateTime startDate, DateTime endDate, int unitId);
        Task<int> DashboardNumberOfTasks(DateTime startDate, DateTime endDate, int unitId);
        Task<int> DashboardNumberOfInProgressTasks(DateTime startDate, DateTime endDate, int unitId);
        #endregion

        /// <summary>
        /// Both trailing parameters default to null, so GetTasksDataSource(unitId, langId) passes
        /// null for each.
        /// </summary>
        Task<List<TaskDTO>> GetTasksDataSource(int unitId, int langId, string? encodedTicketId = null, int? agentId = null);
        Task<List<TaskDTO>> GetTasksList(TaskFilterDTO filters, int unitId, int langId);
        Task<TaskDTO> GetTaskById(int taskId, int unitId, int langId);
        /// <summary>
        /// encodedTicketId is nullable but has no default, so every call must pass it, even as
        /// null.
        /// </summary>
        Task<int> AddTask(TaskAddDTO task, int responsibleUserId, List<IFormFile> files, int unitId, string? encodedTicketId);
        Task<bool> EditTask(TaskUpdateDTO task, int responsibleUserId, List<IFormFile> files, bool changedAttachments, int unitId);
        Task<bool> DeleteTask(int taskId, int unitId);
        Task<bool> UpdateKanbanOrder(TaskKanbanOrderDTO kanban, int unitId);
        Task<int> GetLanguageId(string languageCode);
        Task<List<TaskProgressDTO>> GetTasksProgresses(int unitId, int langId);
        Task<List<TaskProgressDTO>> GetTasksProgressesForForm(int unitId, int langId);
        Task<List<TaskPriorityDTO>> GetTasksPriorities(int unitId, int langId);
        Task<List<TaskAgentDTO>> GetTaskUsers(int unitId);
        Task<List<BatchResponseDTO>> AddTasksFromTemplate(List<TaskAddDTO> tasks, int responsibleUserId, int unitId);
        Task<bool> UpdateFinishActivity(UpdateFinishActivityDTO activity, int unitId);
        Task<bool> ResetTaskStartDate(int taskId, int unitId);
        Task<List<TaskAgentDTO>> GetAgentsByIds(string[] ids, int unitId);
        Task<bool> ResetTaskDueDate(int taskId, int unitId);
        /// <summary>
        /// isSolution is a nullable bool defaulting to null, so it has three states: true, false or
        /// not given.
        /// </summary>
        Task<List<AttachmentDTO>> UploadTaskAttachments(List<IFormFile> files, int taskId, int uploadedBy, int unitId, bool? isSolution = null);
        Task<byte[]> DownloadTaskAttachment(int taskAttId, int unitId);
        Task<bool> RemoveTaskAttachment(int taskAttId, int unitId);
        Task<string> GetFileName(int taskAttId, int unitId);
        Task<bool> UpdateDetails(AttachmentDetailsDTO attachment, int unitId);
        Task<int> CountTasksByAgent(int agentId, int unitId);
        Task<byte[]> DownloadTaskSignature(int signId, int unitId, string token);
        Task<int> AddTaskAsync(TasksTask task);
        /// <summary>
        /// This overload and DeleteTask(taskId, unitId) differ in arity and return type, Result
        /// against bool, so the compiler picks one by whether a unitId is passed.
        /// </summary>
        Task<Result> DeleteTask(int taskId);
        Task<Result> DeleteTaskAsync(int taskId);
        Task<List<TaskDTO>> ListTasks(ApplicationInfoDTO appInfo, int unitId, string encodedTicketId, int? agentId, int langId);
        Task<List<TaskDTO>> ListPaginationTasks(ApplicationInfoDTO appInfo, int unitId, TaskFilterDTO filters, int langId);
        Task<List<TaskDTO>> GetKanbanOrderAsync(int unitId, string? encodedTicketId, int langId, int? agentId);
        Task<Result> UpdateTaskProgress(int taskId, List<IFormFile> files, int unitId, int userId);
        Task<bool> FinishAllActivities(int taskId);
        Task<bool> SetTaskAsFinished(int taskId, int unitId, int? progressId);
        Task<bool> UpdateTaskActivityCheck(UpdateFinishActivityDTO activity, int unitId);
        Task<IEnumerable<TaskSolutionTypeDTO>> GetTaskSolutionTypesAsync(int languageId);
        Task<List<TaskProgressDTO>> GetProgresssList(int unitId, int langId);
        Task<List<TaskProgressDTO>> GetTaskProgressesAsync(int unitId, int langId);
        Task<List<TaskPriorityDTO>> GetPriorityList(int unitId, int langId);
        /// <summary>
        /// Result&lt;int&gt; carries an outcome along with the int, whereas AddTask and
        /// AddTaskAsync return a bare int.
        /// </summary>
        Task<Result<int>> CreateTask(CreateTaskDto request, int userId, int unitId);
        Task<List<UserTaskCountsDTO>> GetUsersTasksCountsAsync(int userId, int unitId);
        Task<List<UserTaskCountsDTO>> GetTaskCountsInvolvedAgentsByUserAsync(int userId, int unitId);
        /// <summary>
        /// The return type is a nullable list, so callers must handle null as well as an empty
        /// list.
        /// </summary>
        Task<List<NameWithCountDto>?> GetUnitYearTasksCountAsync(int unitId, DateTime startDate, DateTime endDate);
        Task<List<NameWithCountDto>> GetNameWithCountGroupBy(DateTime startDate, DateTime endDate, int unitId, int top = 10);
        Task<Result> removeTask(int taskId);
    }
}
