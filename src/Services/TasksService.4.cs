/*
 * Handles task operations: reordering Kanban cards within or across progress columns, adding tasks
 * from a template, setting activity completion and recomputing a task's percentage, listing
 * agents, managing attachment rows together with their blob files, and fetching a signature file
 * over HTTP. Most methods scope the lookup by unitId, change tracked entities from the shared
 * _taskDB context, then commit with _taskDB.Instance.SaveChangesAsync. Attachment bytes go through
 * _azureBlobService, and the signature endpoint's address comes from _configuration.
 */
using System.Net.Http.Headers;
using System.Net;
using PELVAVIOTasksDB.Models;
using Microsoft.EntityFrameworkCore;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.Interfaces;
using DordeTro.DTOs.Common;
using DordeTro.DTOs.Tasks;
using PELVAVIODocumentManagementSystem_Backend.Interfaces;
using Microsoft.Extensions.Configuration;
using DordeTro.DTOs.Common.Dashboard;
using System.Threading.Tasks;
using PELVAVIOAuthService.Configurations;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        /// <summary>
        /// Keeps each column's OrderNumber sequence contiguous by shifting the cards between the
        /// old and new positions. Example within one column: moving a card from 2 to 5 turns cards
        /// 3, 4 and 5 into 2, 3 and 4, then puts the moved card at 5. Moving it from 5 to 2 turns
        /// cards 2, 3 and 4 into 3, 4 and 5.
        /// </summary>
        public async Task<bool> UpdateKanbanOrder(TaskKanbanOrderDTO kanban, int unitId)
        {
            // The task must belong to the caller's unit, or the method returns false without
            // changing anything.
            var task = await _taskDB.TasksTasks.FirstOrDefaultAsync(t => t.Id == kanban.TaskId && t.UnitId == unitId);
            if (task == null)
            {
                return false;
            }

            // The order row is matched by TaskId alone, so it is the unit check above that scopes
            // this lookup.
            var existingKanbanOrder = await _taskDB.TasksTaskKanbanOrders.FirstOrDefaultAsync(ko => ko.TaskId == kanban.TaskId);
            var initialKOrder = existingKanbanOrder;
            if (initialKOrder == null)
            {
                return false;
            }

            if (kanban.ProgressId == initialKOrder.ProgressId)
            {
                int diff = kanban.OrderNumber - initialKOrder.OrderNumber;
                if (diff == 0)
                {
                    return true;
                }

                if (diff > 0)
                {
                    // The Any subquery limits shifting to order rows whose task is in the same
                    // unit, so cards from other units in the same column keep their numbers.
                    var tasks = await _taskDB.TasksTaskKanbanOrders.Where(ko => ko.ProgressId == kanban.ProgressId && ko.OrderNumber > initialKOrder.OrderNumber && ko.OrderNumber <= kanban.OrderNumber
                        && _taskDB.TasksTasks.Any(t => t.Id == ko.TaskId && t.UnitId == unitId)).ToListAsync();
                    foreach (var ko in tasks)
                    {
                        ko.OrderNumber--;
                    }

                    initialKOrder.OrderNumber = kanban.OrderNumber;

                    // One SaveChangesAsync commits the shifted cards and the moved card together.
                    await _taskDB.Instance.SaveChangesAsync();
                }
                else
                {
                    var tasks = await _taskDB.TasksTaskKanbanOrders.Where(ko => ko.ProgressId == kanban.ProgressId && ko.OrderNumber >= kanban.OrderNumber && ko.OrderNumber < initialKOrder.OrderNumber
                        && _taskDB.TasksTasks.Any(t => t.Id == ko.TaskId && t.UnitId == unitId)).ToListAsync();
                    foreach (var ko in tasks)
                    {
                        ko.OrderNumber++;
                    }

                    initialKOrder.OrderNumber = kanban.OrderNumber;

                    await _taskDB.Instance.SaveChangesAsync();
                }

                return true;
            }

            // For a move between columns, the cards below the old position move up by one to close
            // the gap. Example: moving from column A position 3 to column B position 1 turns A's 4
            // and 5 into 3 and 4. It also turns B's 1 and 2 into 2 and 3.
            var oldPgorgressGroup = await _taskDB.TasksTaskKanbanOrders
                .Where(ko => ko.ProgressId == initialKOrder.ProgressId && ko.OrderNumber > initialKOrder.OrderNumber
                    && _taskDB.TasksTasks.Any(t => t.Id == ko.TaskId && t.UnitId == unitId))
                .ToListAsync();

            foreach (var k in oldPgorgressGroup)
            {
                k.OrderNumber--;
            }

            // This query runs while the moved row's ProgressId is still the old column, so the
            // moved card is not in this group and is not incremented.
            var newProgressGroup = await _taskDB.TasksTaskKanbanOrders
                .Where(ko => ko.ProgressId == kanban.ProgressId && ko.OrderNumber >= kanban.OrderNumber
                    && _taskDB.TasksTasks.Any(t => t.Id == ko.TaskId && t.UnitId == unitId))
                .ToListAsync();

            foreach (var k in newProgressGroup)
            {
                k.OrderNumber += 1;
            }

            initialKOrder.ProgressId = kanban.ProgressId;
            initialKOrder.OrderNumber = kanban.OrderNumber;

            // The task's own ProgressId is kept in step with its order row, and the save below
            // commits both in one call.
            task.ProgressId = kanban.ProgressId;

            await _taskDB.Instance.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Tasks are added one at a time, in input order, with no parent or extra context. Each new
        /// Id is paired with the DTO it came from. An empty list returns an empty result. If one
        /// AddTask throws, the tasks already added stay in place.
        /// </summary>
        public async Task<List<BatchResponseDTO>> AddTasksFromTemplate(List<TaskAddDTO> tasks, int responsibleUserId, int unitId)
        {
            var res = new List<BatchResponseDTO>();
            foreach (TaskAddDTO task in tasks)
            {
                int newTaskId = await AddTask(task, responsibleUserId, null, unitId, null);
                res.Add(new BatchResponseDTO
                {
                    Id = newTaskId,
                    Task = task
                });
            }
            return res;
        }

        public async Task<bool> UpdateFinishActivity(UpdateFinishActivityDTO activity, int unitId)
        {
            var existingActivity = await _taskDB.TasksTaskActivities.FirstOrDefaultAsync(a => a.Id == activity.Id && a.UnitId == unitId);
            if (existingActivity == null)
            {
                return false;
            }

            existingActivity.IsFinished = activity.IsFinished;

            // The flag is saved first so that the activity query below reads the updated value.
            await _taskDB.Instance.SaveChangesAsync();

            // The list always contains the activity just updated, so activities.Count is at least
            // 1 and the division below cannot be by zero.
            var activities = await _taskDB.TasksTaskActivities.Where(a => a.TaskId == existingActivity.TaskId).ToListAsync();

            // update task progress
            var task = await _taskDB.TasksTasks.FirstOrDefaultAsync(t => t.Id == existingActivity.TaskId);

            if (task == null)
            {
                return false;
            }

            // Integer division truncates. Example: 1 of 3 finished gives 100 / 3 = 33. Multiplying
            // before dividing keeps the precision that dividing first would lose.
            task.PercentageProgress = (int)(activities.Count(a => a.IsFinished == true) * 100 / activities.Count);

            await _taskDB.Instance.SaveChangesAsync();
            return true;
        }

        public async Task<bool> FinishAllActivities(int taskId)
        {
			try
			{
				// Selection is by taskId only, with no unit filter. A task with no activities
				// still saves and returns true.
				var activities = await _taskDB.TasksTaskActivities.Where(a => a.TaskId == taskId).ToListAsync();

                foreach (var act in activities)
                {
                    act.IsFinished = true;
                }

                await _taskDB.Instance.SaveChangesAsync();

                return true;
            }
			catch (Exception)
			{

				// Any exception during the query or the save is swallowed and reported as false.
				return false;
			}
		}

        public async Task<List<TaskAgentDTO>> GetAgentsByIds(string[] ids, int unitId)
        {
            // Users are joined to persons on PersonId. A user with a null UnitId is treated as
            // unit 1, and null names or emails become empty strings.
            var users = await _taskDB.UsersViews.Join(
                _taskDB.PersonsViews, u => u.PersonId, p => p.Id, (u, p) => new TaskAgentDTO
                {
                    Id = (int)u.Id,
                    UnitId = (u.UnitId ?? 1),
                    PersonId = (int)p.Id,
                    userName = u.UserName != null ? u.UserName : String.Empty,
                    EmailAddress = u.EmailAddress != null ? u.EmailAddress : String.Empty,
                    IsActive = (u.IsActive ?? false),
                    LanguageId = u.LanguageId,
                    defaultDepartmentId = u.DefaultDepartmentId,
                    DefaultPositionId = u.DefaultPositionId,
                }).Where(u => u.UnitId == unitId && ids.Contains(u.Id.ToString())).ToListAsync();

            return users;
        }

        public async Task<string> GetFileName(int taskAttId, int unitId)
        {
            var att = await _taskDB.TasksTaskAttachments.FirstOrDefaultAsync(a => a.Id == taskAttId && a.UnitId == unitId);
            // Returns the fixed text "notFound" instead of null when no attachment in the unit
            // matches.
            return att != null ? att.Filename : "notFound";
        }

        public async Task<byte[]?> DownloadTaskAttachment(int taskAttId, int unitId)
        {
            var taskAtt = await _taskDB.TasksTaskAttachments.FirstOrDefaultAsync(a => a.Id == taskAttId && a.UnitId == unitId);

            // Returns null when there is no row or when Folder or Filename is empty. It only calls
            // blob storage when both are present.
            if (taskAtt != null && !string.IsNullOrEmpty(taskAtt.Folder) && !string.IsNullOrEmpty(taskAtt.Filename))
            {
                var res = await _azureBlobService.DownloadFileFromFolder(taskAtt.Folder, taskAtt.Filename, unitId);
                return res;
            }
            else
            {
                return null;
            }
        }

        public async Task<bool> RemoveTaskAttachment(int taskAttId, int unitId)
        {
            var taskAtt = await _taskDB.TasksTaskAttachments.FirstOrDefaultAsync(a => a.Id == taskAttId && a.UnitId == unitId);

            if (taskAtt != null && !string.IsNullOrEmpty(taskAtt.Folder) && !string.IsNullOrEmpty(taskAtt.Filename))
            {
                // The blob is deleted before the database row. If the blob call throws, the row
                // stays in the table.
                await _azureBlobService.DeleteFileFromFolder(taskAtt.Folder, taskAtt.Filename, unitId);
                _taskDB.TasksTaskAttachments.Remove(taskAtt);

                await _taskDB.Instance.SaveChangesAsync();

                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<bool> UpdateDetails(AttachmentDetailsDTO attachment, int unitId)
        {
            var att = await _taskDB.TasksTaskAttachments.FirstOrDefaultAsync(a => a.Id == attachment.AttachmentId && a.UnitId == unitId);

            if (att != null)
            {
                // Only Details changes. The file and its location are left as they are.
                att.Details = attachment.Details;
                await _taskDB.Instance.SaveChangesAsync();
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<int> CountTasksByAgent(int agentId, int unitId)
        {
            // Counts the agent's assignment rows in the unit, so each task-agent row adds one.
            var count = await _taskDB.TasksTaskAgents.Where(ta => ta.AgentId == agentId && ta.UnitId == unitId).CountAsync();
            return count;
        }

        public async Task<byte[]?> DownloadTaskSignature(int signId, int unitId, string token)
        {
            try
            {
                var _appSettings = _configuration.GetSection(nameof(AppSettings)).Get<AppSettings>();
                // A non-blank ASSETMANAGEMENT_URL configuration value takes precedence over the
                // AppSettings API URL.
                string assetUrl = !String.IsNullOrWhiteSpace(this._configuration["ASSETMANAGEMENT_URL"]) ?
                            this._configuration["ASSETMANAGEMENT_URL"] : _appSettings!.PELVAVIOAssetManagementApiUrl;

                // The base URL is everything before the first "asset" in that URL. If the URL has
                // no "asset", IndexOf returns -1, Substring throws, and the catch returns null.
                string authUrl = assetUrl.Substring(0, assetUrl.IndexOf("asset"));
                using var _httpClient = new HttpClient();
                // The caller's token is forwarded as a Bearer header to the document-management
                // preview endpoint.
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                using var response = await _httpClient.GetAsync($"{authUrl}dms_api/api/DocumentManagement/previewFile/{signId}");
                // A non-success status throws here and ends in the catch, so the caller gets null
                // rather than an error body.
                response.EnsureSuccessStatusCode();
                var fileBytes = await response.Content.ReadAsByteArrayAsync();
                return fileBytes != null ? fileBytes : new byte[0];
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
