/*
 * Creates and edits unit-scoped tasks through the _taskDB context and stores their files through
 * _azureBlobService. AddTask saves the task first to obtain its Id, then adds agents, watchers,
 * activities, a kanban order row at the end of the task's progress column, and attachments, and
 * saves again. EditTask loads the task with its agents, watchers and activities and applies only
 * the DTO parts that are present. It diffs each related collection against the request, and for a
 * progress change it calls UpdateKanbanAfterProgressChanged before overwriting ProgressId.
 * UploadTaskAttachments saves one attachment row per file to get its Id, then sends all the files
 * to blob storage in a single call.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Net.Http;
using PELVAVIODocumentManagementSystem_Backend.Interfaces;
using DordeTro.DTOs.Common;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;


namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        /// <summary>
        /// Returns the new task's database Id. Progress and Priority fall back to Id 1 when the DTO
        /// leaves them out. Agents is iterated without a null check, so callers must pass a list,
        /// even an empty one, while Watchers and Activities may be null.
        /// </summary>
        public async Task<int> AddTask(TaskAddDTO task, int responsibleUserId, List<IFormFile> files, int unitId, string encodedTicketId)
        {
            try
            {
                // Create the main task
                var newTask = new TasksTask
                {
                    UnitId = unitId,
                    Subject = task.Subject,
                    CreatedBy = responsibleUserId,
                    CreatedAt = DateTime.UtcNow,
                    DueDate = task.DueDate,
                    IsFinished = false,
                    FinishedAt = null,
                    TaskSolutionTypeId = task.TaskSolutionTypeId,
                    SolutionHint = task.SolutionHint ?? "",
                    Description = task.Description ?? null,
                    EstimatedDuration = task.EstimatedDuration ?? null,
                    StartedDate = task.StartedDate ?? null,
                    PlanId = null,
                    ProgressId = task.Progress != null ? task.Progress.Id : 1 , 
                    PriorityId = task.Priority != null ? task.Priority.Id : 1 , 
                    EncodedTicketId = encodedTicketId ?? null,

                };

                // This first save is what assigns newTask.Id, which every child row below
                // references. A failure after this point leaves the task row already stored
                // without its children.
                _taskDB.TasksTasks.Add(newTask);
                await _taskDB.Instance.SaveChangesAsync();

                // -----------------------------
                // Add Agents
                // -----------------------------
                foreach (var agent in task.Agents)
                {
                    var newTaskAgent = new TasksTaskAgent
                    {
                        UnitId = unitId,
                        TaskId = newTask.Id,
                        AgentId = agent.Id
                    };
                    _taskDB.TasksTaskAgents.Add(newTaskAgent);
                }
                // -----------------------------
                // Add Watchers
                // -----------------------------
                if (task.Watchers != null && task.Watchers.Any())
                {
                    foreach (var watcher in task.Watchers)
                    {
                        var newTaskWatcher = new TasksTaskWatcher
                        {
                            UnitId = unitId,
                            TaskId = newTask.Id,
                            WatcherId = watcher.Id
                        };
                        _taskDB.TasksTaskWatchers.Add(newTaskWatcher);
                    }
                }

                // -----------------------------
                // Add Task Activities
                // -----------------------------
                if (task.Activities != null && task.Activities.Any())
                {
                    // Activities get OrderIndex from their position in the request: three
                    // activities get 0, 1 and 2.
                    int index = 0;
                    foreach (var activity in task.Activities)
                    {
                        var newTaskActivity = new TasksTaskActivity
                        {
                            UnitId = unitId,
                            TaskId = newTask.Id,
                            Description = activity.Description,
                            IsFinished = false,
                            OrderIndex = index,
                        };
                        index++;
                        _taskDB.TasksTaskActivities.Add(newTaskActivity);
                    }
                }

                // New card goes at the end of its board column: a column holding cards 0, 1 and 2
                // counts 3, so this task gets OrderNumber 3. The count takes only the unit's cards
                // in that ProgressId.
                var newOrderIndex = await _taskDB.TasksTaskKanbanOrders
                    .Where(ko => ko.ProgressId == newTask.ProgressId && _taskDB.TasksTasks.Any(t => t.Id == ko.TaskId && t.UnitId == unitId))
                    .CountAsync();

                // ProgressId was set above from the DTO or the default 1, so the int cast always
                // has a value here.
                var newKanbanOrder = new TasksTaskKanbanOrder()
                {
                    TaskId = newTask.Id,
                    ProgressId = (int)newTask.ProgressId,
                    OrderNumber = newOrderIndex,
                };

                // The kanban row, agents, watchers and activities are only tracked so far and are
                // committed by the final save, unless UploadTaskAttachments saves them earlier.
                _taskDB.TasksTaskKanbanOrders.Add(newKanbanOrder);

                // Add Attachments
                if(files != null && files.Count > 0)
                {
                   // UploadTaskAttachments calls SaveChangesAsync on the same _taskDB.Instance, so
                   // its first save also commits the child rows added above.
                   var upload = await UploadTaskAttachments(files, newTask.Id, responsibleUserId, unitId);
                }

                // Commits whatever is still pending: the child rows and kanban row when no files
                // were given.
                await _taskDB.Instance.SaveChangesAsync();
                return newTask.Id;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message, so the
                // original exception type is not available to them.
                throw new Exception(ex.Message);
            }

           
        }

        /// <summary>
        /// Keeps OrderNumbers within each unit's progress column dense from 0. It only changes
        /// tracked entities and does not save, so the caller's SaveChangesAsync commits it. It must
        /// run while existingTask.ProgressId still holds the old value, or the comparison below
        /// sees no change.
        /// </summary>
        public async Task UpdateKanbanAfterProgressChanged(TasksTask existingTask, int newProgressId)
        {
            // progress is changed => change Kanban order
            if (existingTask.ProgressId != newProgressId)
            {
                // The row is looked up by TaskId alone. If the task has no kanban row, nothing is
                // shifted and no row is created.
                var existingKanbanOrder = await _taskDB.TasksTaskKanbanOrders.FirstOrDefaultAsync(ko => ko.TaskId == existingTask.Id);

                if (existingKanbanOrder != null)
                {
                    // take all tasks of old Progress
                    var oldPgorgressGroup = await _taskDB.TasksTaskKanbanOrders
                        .Where(ko => ko.ProgressId == existingKanbanOrder.ProgressId && ko.OrderNumber > existingKanbanOrder.OrderNumber
                            && _taskDB.TasksTasks.Any(t => t.Id == ko.TaskId && t.UnitId == existingTask.UnitId))
                        .ToListAsync();

                    // Update OrderNumber -1 
                    foreach (var ko in oldPgorgressGroup)
                    {
                        // Closes the gap left in the old column. With cards 0, 1, 2 and 3, moving
                        // card 1 out turns 2 into 1 and 3 into 2.
                        ko.OrderNumber = ko.OrderNumber - 1;
                    }

                    // The count runs in the database, where the moved row still has its old
                    // ProgressId, so only the other cards are counted. If the new column holds 0
                    // and 1, the count is 2 and the moved card gets 2.
                    var newOrderIndex = await _taskDB.TasksTaskKanbanOrders
                        .Where(ko => ko.ProgressId == newProgressId && _taskDB.TasksTasks.Any(t => t.Id == ko.TaskId && t.UnitId == existingTask.UnitId))
                        .CountAsync();

                    // move the task to the end of the new progress
                    existingKanbanOrder.ProgressId = newProgressId;
                    existingKanbanOrder.OrderNumber = newOrderIndex;
                }
            }        
        }

        /// <summary>
        /// Returns false when no task with that Id exists in the unit; otherwise it returns true
        /// after saving. Null scalar fields mean "leave unchanged", so this method cannot clear a
        /// field to null. A null collection also leaves it unchanged, while an empty list removes
        /// every entry.
        /// </summary>
        public async Task<bool> EditTask(TaskUpdateDTO task, int responsibleUserId, List<IFormFile> files, bool changedAttachments, int unitId)
        {
            // Fetch the existing task with related navigation properties.
            var existingTask = await _taskDB.TasksTasks
                .Include(a => a.TasksTaskAgents)
                .Include(w => w.TasksTaskWatchers)
                .Include(a => a.TasksTaskActivities)
                .FirstOrDefaultAsync(t => t.Id == task.Id && t.UnitId == unitId);

            if (existingTask == null)
                return false;


            if(task.Subject != null)
                existingTask.Subject = task.Subject;
            if (task.DueDate.HasValue)
                existingTask.DueDate = task.DueDate;
            if (task.SolutionHint != null)
                existingTask.SolutionHint = task.SolutionHint;
            if (task.Description != null)
                existingTask.Description = task.Description;
            if (task.StartedDate.HasValue)
                existingTask.StartedDate = task.StartedDate;
            if (task.TaskSolutionTypeId.HasValue) 
                existingTask.TaskSolutionTypeId = task.TaskSolutionTypeId.Value;
            if (task.EstimatedDuration.HasValue)
                existingTask.EstimatedDuration = task.EstimatedDuration;
            
            // -------------------------
            // Update Progress
            // -------------------------
            if(task.Progress != null)
            {
                // The kanban shift and the new ProgressId below are both committed by a later save
                // in this method.
                await UpdateKanbanAfterProgressChanged(existingTask, task.Progress.Id);

                existingTask.ProgressId = task.Progress.Id;
            }
            // -------------------------
            // Update Priority
            // -------------------------
            if(task.Priority != null)
                existingTask.PriorityId = task.Priority == null ? null : task.Priority.Id;

            // -------------------------
            // Update Agents: add missing agents, remove those no longer needed.
            // -------------------------
            if (task.Agents != null) {
                // Get current and desired lists
                var existingAgentIds = existingTask.TasksTaskAgents.Select(a => a.AgentId).ToList();
                // Agent diff by Id. With existing agents {1, 2} and a desired set {2, 3}, agent 1
                // is removed, agent 3 is added and agent 2 is kept.
                var desiredAgentIds = (task.Agents ?? new List<TaskAgentDTO>()).Select(a => a.Id).ToList();

                // --- Remove agents no longer needed ---
                var agentsToRemove = existingTask.TasksTaskAgents
                    .Where(x => !desiredAgentIds.Contains(x.AgentId.Value))
                    .ToList();
                if (agentsToRemove.Any())
                    _taskDB.TasksTaskAgents.RemoveRange(agentsToRemove);

                // --- Add missing agents ---
                var agentsToAdd = desiredAgentIds.Where(id => !existingAgentIds.Contains(id)).ToList();
                foreach (var agentId in agentsToAdd)
                {
                    // New rows are added through the loaded navigation collection, so EF tracks
                    // them as inserts tied to this task.
                    existingTask.TasksTaskAgents.Add(new TasksTaskAgent
                    {
                        UnitId = unitId,
                        TaskId = existingTask.Id,
                        AgentId = agentId
                    });
                }

            }


            // -------------------------
            // Update Watchers: add missing watchers, remove those no longer needed.
            // -------------------------
            if (task.Watchers != null)
            {
                // Get current and desired lists
                var existingWatcheIds = existingTask.TasksTaskWatchers.Select(a => a.WatcherId).ToList();
                // Uses the same diff as agents. A watcher row is removed when its WatcherId is
                // absent from the request and added when a requested Id is not yet present.
                var desiredWatcherIds = (task.Watchers ?? new List<TaskAgentDTO>()).Select(a => a.Id).ToList();

                // --- Remove watchers no longer needed ---
                var watchersToRemove = existingTask.TasksTaskWatchers
                    .Where(x => !desiredWatcherIds.Contains(x.WatcherId.Value))
                    .ToList();
                if (watchersToRemove.Any())
                    _taskDB.TasksTaskWatchers.RemoveRange(watchersToRemove);

                // --- Add missing watchers ---
                var watchersToAdd = desiredWatcherIds.Where(id => !existingWatcheIds.Contains(id)).ToList();
                foreach (var watcherId in watchersToAdd)
                {
                    existingTask.TasksTaskWatchers.Add(new TasksTaskWatcher
                    {
                        UnitId = unitId,
                        TaskId = existingTask.Id,
                        WatcherId = watcherId
                    });
                }
            }

            // -------------------------
            // Update Task Activities:
            // - For activities already in DB update Description & IsFinished.
            // - For new ones, add; for those missing, remove.
            // -------------------------
            if (task.Activities != null)
            {
                // For activities, Id > 0 means an existing row and Id 0 means a new one. A
                // requested Id that is negative, or positive but not one of this task's
                // activities, is neither updated nor added.
                var existingActivities = existingTask.TasksTaskActivities.ToList();
                var desiredActivities = (task.Activities ?? new List<TaskActivityDTO>()).ToList();

                // Re-index OrderIndex
                for (int i = 0; i < desiredActivities.Count; i++)
                {
                    // The client's OrderIndex is overwritten by list position. For [A(5), new
                    // B(0), C(7)], A gets 0, B gets 1 and C gets 2.
                    desiredActivities[i].OrderIndex = i;
                }

                var desiredActivityIds = desiredActivities.Where(a => a.Id > 0).Select(a => a.Id).ToList();

                // Remove activities not in desired list.
                var activitiesToRemove = existingActivities
                    .Where(x => !desiredActivityIds.Contains(x.Id))
                    .ToList();
                if (activitiesToRemove.Any())
                    _taskDB.TasksTaskActivities.RemoveRange(activitiesToRemove);

                // Update existing activities.
                foreach (var existing in existingActivities)
                {
                    // Rows queued for removal above are still in existingActivities, but they find
                    // no matching dto and are skipped.
                    var dto = desiredActivities.FirstOrDefault(a => a.Id == existing.Id);
                    if (dto != null)
                    {
                        existing.Description = dto.Description;
                        existing.IsFinished = dto.IsFinished;
                        existing.OrderIndex = dto.OrderIndex;
                    }
                }

                // Add new activities.
                var activitiesToAdd = desiredActivities.Where(a => a.Id == 0).ToList();
                foreach (var dto in activitiesToAdd)
                {
                    existingTask.TasksTaskActivities.Add(new TasksTaskActivity
                    {
                        UnitId = unitId,
                        TaskId = existingTask.Id,
                        Description = dto.Description,
                        IsFinished = dto.IsFinished,
                        OrderIndex = dto.OrderIndex
                    });
                }
            }

            // The flag replaces all attachments: each old blob and row is deleted, then the given
            // files are uploaded. With files null or empty, nothing is uploaded, so every
            // attachment is cleared.
            if (changedAttachments)
            {
                // Remove Old Attachments
                var attList = await _taskDB.TasksTaskAttachments.Where(a => a.TaskId == existingTask.Id && a.UnitId == unitId).ToListAsync();

                foreach (var att in attList)
                {
                    // A row with an empty Folder or Filename is still removed from the database;
                    // only the blob delete is skipped.
                    if (!string.IsNullOrEmpty(att.Folder) && !string.IsNullOrEmpty(att.Filename))
                    {
                        await _azureBlobService.DeleteFileFromFolder(att.Folder, att.Filename , unitId);
                    }
                    _taskDB.TasksTaskAttachments.Remove(att);
                    // Saving inside the loop also commits the field and collection edits made
                    // above when the first old attachment is removed.
                    await _taskDB.Instance.SaveChangesAsync();
                }


                // The returned list is null when files is null or empty.
                var upload = await UploadTaskAttachments(files, existingTask.Id, responsibleUserId, unitId);
            }

            // Save the changes.
            await _taskDB.Instance.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Returns DTOs for the created attachments. It returns null, not an empty list, when the
        /// task is not found in the unit or no files are given. Every file of a task goes under the
        /// folder name TASK-{taskId}, and isSolution is copied to each row unchanged.
        /// </summary>
        public async Task<List<AttachmentDTO>> UploadTaskAttachments(List<IFormFile> files,int taskId, int uploadedBy , int unitId, bool? isSolution = null)
        {
            var task = await _taskDB.TasksTasks.FirstOrDefaultAsync(i => i.Id == taskId && i.UnitId == unitId);
            var res = new List<AttachmentDTO>();
            if (task != null && files != null && files.Count > 0)
            {

                // The user is looked up only for the display name in the result; a missing user
                // gives an empty name.
                var user = await _taskDB.UsersViews.FirstOrDefaultAsync(u => u.Id == uploadedBy);

                foreach (var file in files)
                {
                    // UploadedDate is local server time, unlike the task's CreatedAt in AddTask,
                    // which is UTC.
                    var taskAtt = new TasksTaskAttachment()
                    {
                        UnitId = unitId,
                        TaskId = taskId,
                        Folder = $"TASK-{taskId}",
                        Filename = file.FileName,
                        UploadedBy = uploadedBy,
                        UploadedDate = DateTime.Now,
                        Details = "",
                        IsSolution = isSolution
                    };

                    _taskDB.TasksTaskAttachments.Add(taskAtt);
                    // Each file's row is saved on its own so that taskAtt.Id is populated for the
                    // DTO built next.
                    await _taskDB.Instance.SaveChangesAsync();

                    // Both casts read values assigned a few lines above, so neither is null.
                    var addedFile = new AttachmentDTO()
                    {
                        Id = taskAtt.Id,
                        Folder = taskAtt.Folder,
                        Filename = taskAtt.Filename,
                        Details = taskAtt.Details,
                        UnitId = unitId,
                        UploadedBy = new UtilityDTO() { Id = (int)taskAtt.UploadedBy, Name = user != null ? user.UserName : "" },
                        UploadedDate = (DateTime)taskAtt.UploadedDate
                    };

                    res.Add(addedFile);
                }


                // Add Files to BlobStorage 

                var folderMetadata = new Dictionary<string, string>() { { "ID", $"{taskId}" }, { "PATH", "TASK" } };
                // Blobs are uploaded only after all rows are saved, in one call with metadata ID =
                // taskId and PATH = TASK. If this upload fails, the attachment rows remain stored.
                await _azureBlobService.UploadFilesToFolder(files, folderMetadata, unitId);

               

                return res;
            }
            return null;
        }
    }
}
