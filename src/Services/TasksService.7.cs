/*
 * Manages a unit's tasks in the database context `_taskDB`, which every method here uses.
 * `DeleteTask` deletes a task together with its dependent rows inside a transaction and closes the
 * gap it leaves in its Kanban column. `removeTask` keeps the task but clears its project and
 * records an activity. `GetNameWithCountGroupBy` counts a unit's tasks per progress state within a
 * due-date range.
 */
using System.Net;
using System.Data;
using PELVAVIOAuthService;
using PELVAVIOAuthService.Results;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using Microsoft.EntityFrameworkCore;
using PELVAVIOTasksDB.Models.ContextGeneral;

using DordeTro.Types;
using DordeTro.DTOs.Common;
using DordeTro.Interfaces;
using DordeTro.DTOs.Common.Dashboard;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        #region Create Update Remove
     

        /// <summary>
        /// Returns false when no task matches both the id and the unit, so a task belonging to
        /// another unit is never deleted. Otherwise it returns true once everything is committed.
        /// </summary>
        public async Task<bool> DeleteTask(int taskId, int unitId)
        {
            // The transaction makes the deletes and the Kanban renumbering commit or roll back
            // together.
            await using var transaction = await _taskDB.Instance.Database.BeginTransactionAsync();
            try
            {
                // The child collections are loaded so that `RemoveRange` can mark each loaded
                // child row as deleted.
                var task = await _taskDB.TasksTasks
                    .Include(t => t.TasksTaskAgents)
                    .Include(t => t.TasksTaskWatchers)
                    .Include(t => t.TasksTaskActivities)
                    .Include(t => t.TasksTaskAttachments)
                    .Include(t => t.TasksTaskSolutionValue)
                    .FirstOrDefaultAsync(t => t.Id == taskId && t.UnitId == unitId);
        
                if (task is null)
                {
                    await transaction.RollbackAsync();
                    return false;
                }
        
                if (task.TasksTaskAgents.Any()) _taskDB.TasksTaskAgents.RemoveRange(task.TasksTaskAgents);
                if (task.TasksTaskWatchers.Any()) _taskDB.TasksTaskWatchers.RemoveRange(task.TasksTaskWatchers);
                if (task.TasksTaskActivities.Any()) _taskDB.TasksTaskActivities.RemoveRange(task.TasksTaskActivities);
                if (task.TasksTaskAttachments.Any()) _taskDB.TasksTaskAttachments.RemoveRange(task.TasksTaskAttachments);
                if (task.TasksTaskSolutionValue != null) _taskDB.TasksTaskSolutionValues.Remove(task.TasksTaskSolutionValue);
        
                // This lookup matches on the task id alone, while the renumbering below is limited
                // to the unit's tasks.
                var existingKanbanOrder = await _taskDB.TasksTaskKanbanOrders.FirstOrDefaultAsync(ko => ko.TaskId == taskId);
                if (existingKanbanOrder != null)
                {
                    // Only the unit's rows in the same progress column with a higher order number
                    // shift down by one, closing the gap. For example, deleting order 3 of 5 turns
                    // 4 and 5 into 3 and 4.
                    var subsequentOrders = await _taskDB.TasksTaskKanbanOrders
                        .Where(ko => ko.ProgressId == existingKanbanOrder.ProgressId &&
                                     ko.OrderNumber > existingKanbanOrder.OrderNumber &&
                                     _taskDB.TasksTasks.Any(t => t.Id == ko.TaskId && t.UnitId == unitId))
                        .ToListAsync();
        
                    // Only tracked entities change here. They are persisted by the same
                    // `SaveChangesAsync` as the deletes.
                    foreach (var order in subsequentOrders)
                    {
                        order.OrderNumber--;
                    }
                    _taskDB.TasksTaskKanbanOrders.Remove(existingKanbanOrder);
                }
        
                _taskDB.TasksTasks.Remove(task);
                // A single save writes every removal and renumbering. If it throws, the catch
                // block rolls back.
                await _taskDB.Instance.SaveChangesAsync();
        
                await transaction.CommitAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                // The bare `throw` passes the original exception to the caller after rollback.
                throw;
            }
        }

        /// <summary>
        /// Does not delete anything. It detaches the task from its project and logs an activity,
        /// with no unit check and no transaction.
        /// </summary>
        public async Task<Result> removeTask(int taskId)
        {
            var task = await _taskDB.TasksTasks
               .FirstOrDefaultAsync(a => a.Id == taskId);

            // A missing task still yields status OK, so calling this again is harmless.
            if (task == null) return new Result((int)HttpStatusCode.OK);

      
            task.ProjectId = null;
            _taskDB.TasksTasks.Update(task);
            // The activity is saved by the same `SaveChangesAsync` as the cleared `ProjectId`.
            var activity = new TasksTaskActivity()
            {
                TaskId = task.Id,
                CreatedBy = 0,
                CreatedDate = DateTime.Now,
                ActivityType = (int)ActivityType.DepartmentMove,
                ActivityDescriptionCode = "5.4",
                Status = (int)RequestStatus.New
            };
            _taskDB.TasksTaskActivities.Add(activity);

            await _taskDB.Instance.SaveChangesAsync();
            return new Result((int)HttpStatusCode.OK);
        }

     
        #endregion

        #region Get
      
        /// <summary>
        /// Both date bounds are inclusive. For example, if 12 tasks are "open" and 5 are "closed",
        /// and top is 1, the result is only "open" with a count of 12.
        /// </summary>
        public async Task<List<NameWithCountDto>> GetNameWithCountGroupBy(
            DateTime startDate,
            DateTime endDate,
            int unitId,
            int top = 10
        )
        {
            var tasksQuery = _taskDB.TasksTasks
                .Where(t => t.UnitId == unitId &&
                            t.DueDate >= startDate &&
                            t.DueDate <= endDate)
                .Select(t => new
                {
                    t.ProgressId,
                    ProgressName = t.Progress!.NameAr,
                    DateToUse = t.DueDate
                });

            var groupedData = await tasksQuery
                .GroupBy(t => new { t.ProgressId, t.ProgressName })
                .Select(g => new NameWithCountDto
                {
                    ProgressId = g.Key.ProgressId ?? 0,
                    Name = g.Key.ProgressName,
                    Count = g.Count()
                })
                .OrderByDescending(x => x.Count)
                .Take(top)
                .ToListAsync();

            return groupedData;
        }


        
        #endregion
    }
}
