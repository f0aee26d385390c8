/*
 * Marks a task as finished and records its solution inside one database transaction. The task gets
 * a UTC finish time, the kanban and the task's activities are updated through helpers, and the
 * progress is set to completed. Then, by solution type, either the first uploaded file is stored
 * and linked as the solution value, or all files are uploaded as attachments and a solution value
 * row without a file is added. One save and one commit follow. Any exception rolls the transaction
 * back and is rethrown as a plain Exception carrying only the message.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using PELVAVIOAuthenticatorDB.Models;
using PELVAVIOAuthService.Results;
using DordeTro.Errors;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models.ContextGeneral;
using PELVAVIOTasksDB.Models.ContextGeneral.Enums;
using System.Text.Json;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory;
using JsonSerializer = System.Text.Json.JsonSerializer;
using DordeTro.DTOs.Tasks;
using DordeTro.DTOs.Common;
using DordeTro.DTOs.Common.Enums;
using Microsoft.Extensions.Logging;

namespace DordeTro.Services
{
    public partial class TasksService
    {
        public async Task<Result> UpdateTaskProgress(int taskId, List<IFormFile> files, int unitId, int userId)
        {
            // Because of await using, the transaction is disposed on every exit path, including
            // the early failure returns below, which leave without committing.
            await using var transaction = await _taskDB.Instance.Database.BeginTransactionAsync();
            try
            {
                var task = await _taskDB.TasksTasks.SingleOrDefaultAsync(e => e.Id == taskId);

                if (task == null)
                    return TaskErrors.NotFound(taskId);

                // A task can be completed only once, so a second call fails here before anything
                // is saved.
                if (task.IsFinished)
                    return Result.Failure(TaskErrors.AlreadyFinished(taskId));

                task.IsFinished = true;
                task.FinishedAt = DateTime.UtcNow;
                await UpdateKanbanAfterProgressChanged(task, 3);
                await FinishAllActivities(taskId);
                task.ProgressId = (int)ProgressTypes.Completed;


                if (task.TaskSolutionTypeId == (int)ETasksSolutionType.File)
                {
                    try
                    {
                        // Only files[0] is uploaded. An empty list throws here, and the outer
                        // catch turns that into a rollback.
                        var (fileId, _) = await _fileManagerTasks.UploadFile(files[0], unitId, userId);

                        await _taskDB.TasksTaskSolutionValues.AddAsync(
                            new TasksTaskSolutionValue()
                            {
                                TaskId = taskId,
                                FileId = fileId
                            }
                        );
                    }
                    catch (Exception ex)
                    {
                        // The outer handler rolls back after this rethrow.
                        throw new Exception(ex.Message);
                    }
                }
                if (task.TaskSolutionTypeId == (int)ETasksSolutionType.TaskAttachment)
                {
                    await UploadTaskAttachments(files, taskId, userId, unitId, true);

                    // For attachment solutions the row carries only the task id, with no FileId,
                    // since the files were stored as task attachments by the call above.
                    await _taskDB.TasksTaskSolutionValues.AddAsync(
                        new TasksTaskSolutionValue()
                        { 
                            TaskId = taskId
                        }
                    );
                }



                await _taskDB.Instance.SaveChangesAsync();

                await transaction.CommitAsync();
                return Result.Success();
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                throw new Exception(ex.Message);
            }
        }
    }
}
