/*
 * Deletes one task and, when present, its solution value. The task is loaded with that value
 * included, a missing id returns a not-found failure, and both removals are written by a single
 * SaveChangesAsync call.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using PELVAVIOAuthenticatorDB.Models;
using PELVAVIOAuthService.Results;
using DordeTro.Errors;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models.ContextGeneral;
using PELVAVIOTasksDB.Models.ContextGeneral.Enums;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        public async Task<Result> DeleteTask(int taskId)
        {
            // The null check below only sees an existing solution value because this Include loads
            // it with the task.
            var task = await _taskDB.TasksTasks
                .Include(e => e.TasksTaskSolutionValue)
                .SingleOrDefaultAsync(task => task.Id == taskId);

            if (task == null)
                return Result.Failure(TaskErrors.NotFound(taskId));

            // Eliminar primero los valores de solución si existen
            if (task.TasksTaskSolutionValue != null)
            {
                _taskDB.TasksTaskSolutionValues.Remove(task.TasksTaskSolutionValue);
            }

            _taskDB.TasksTasks.Remove(task);

            // Both removals are pending until this call, so they are saved together.
            await _taskDB.Instance.SaveChangesAsync();

            return Result.Success();
        }
    }
}
