/*
 * Reopens a finished task and sets the finished flag of a task activity, each looked up by id
 * within a unit so records of other units are not touched. Reopening runs in one database
 * transaction: it deletes the task's solution value and solution attachments, clears its finished
 * state, updates the kanban for the new progress, then saves and commits; any exception rolls the
 * work back and yields false.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PELVAVIOAuthenticatorDB.Models;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.Services;
public partial class TasksService : ITasksService
{
    public async Task<bool> SetTaskAsFinished(int taskId, int unitId, int? progressId)
    {
        var transaction = await _taskDB.Instance.Database.BeginTransactionAsync();
        try
        {
            var task = _taskDB.TasksTasks.SingleOrDefault(x => x.Id == taskId && x.UnitId == unitId);
            if (task == null) return false;
            // Only a task that is currently finished can be reopened; an unfinished one is left as
            // is and reports false.
            if (task != null && !task.IsFinished) return false;
            var solutionValue = _taskDB.TasksTaskSolutionValues.SingleOrDefault(x => x.TaskId == taskId);
            if (solutionValue != null) _taskDB.TasksTaskSolutionValues.Remove(solutionValue);
            var solutionAttached = _taskDB.TasksTaskAttachments.Where(ta =>
                                                                        ta.TaskId == taskId &&
                                                                        ta.UnitId == unitId &&
                                                                        ta.IsSolution == true)
                                                              .ToList();
            if (solutionAttached != null && solutionAttached.Count > 0) _taskDB.TasksTaskAttachments.RemoveRange(solutionAttached);
            task.IsFinished = false;
            task.FinishedAt = null;
            // A null progressId falls back to 2.
            int settedProgressId = progressId ?? 2;
            // Called before ProgressId is overwritten, so the kanban update can still read the
            // task's old progress alongside the new id.
            await UpdateKanbanAfterProgressChanged(task, settedProgressId);
            task.ProgressId = settedProgressId;
            await _taskDB.Instance.SaveChangesAsync();
            await transaction.CommitAsync();
            return true;
        }
        catch (Exception ex)
        {
            await transaction.RollbackAsync();
            return false;
        }
        finally { if (transaction != null) await transaction.DisposeAsync(); }
    }
    /// <summary>
    /// Returns false when no activity matches both the id and the unit; otherwise saves the new
    /// flag without a transaction.
    /// </summary>
    public async Task<bool> UpdateTaskActivityCheck(UpdateFinishActivityDTO activity, int unitId)
    {
        var currentActivity = await _taskDB.TasksTaskActivities.FirstOrDefaultAsync(a =>
                                                                                    a.Id == activity.Id &&
                                                                                    a.UnitId == unitId);
        if (currentActivity == null) return false;
        currentActivity.IsFinished = activity.IsFinished;
        await _taskDB.Instance.SaveChangesAsync();
        return true;
    }
}
