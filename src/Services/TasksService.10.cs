/*
 * Loads a unit's tasks and turns each one into a TaskDTO. It first builds an agent lookup keyed by
 * user Id, then queries tasks with their related collections and translated lookups. Each loaded
 * task is passed to Map together with the language Id and that lookup.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Primitives;
using System;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using System.Runtime;
using System.Collections.Generic;

namespace DordeTro.Services
{
    using Microsoft.EntityFrameworkCore;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PELVAVIOTasksDB.Models.ContextGeneral;
    using DordeTro.DTOs.Tasks;

    public partial class TasksService : ITasksService
    {

        public async Task<List<TaskDTO>> GetKanbanOrderAsync(int unitId, string? encodedTicketId, int langId, int?agentId)
        {
            try
            {
                // A user with a null UnitId is treated as unit 1, so a unitId of 1 also picks up
                // those users. A user Id appearing twice in the join makes ToDictionaryAsync
                // throw.
                var agentsDictionary = await _taskDB.UsersViews
    .Join(_taskDB.PersonsViews,
        u => u.PersonId,
        p => p.Id,
        (u, p) => new TaskAgentDTO
        {
            Id = (int)u.Id,
            UnitId = u.UnitId ?? 1, // Use null-coalescing to handle NULL
            PersonId = (int)p.Id,
            userName = u.UserName ?? string.Empty, // Handle NULLs
            EmailAddress = u.EmailAddress ?? string.Empty,
            IsActive = u.IsActive ?? false,
   LanguageId = u.LanguageId, // Assuming this may be null
   defaultDepartmentId = u.DefaultDepartmentId,
   DefaultPositionId = u.DefaultPositionId
 })
    .Where(u => u.UnitId == unitId) // Filter only if unit matches
    .ToDictionaryAsync(a => a.Id);  // Convert to Dictionary


                // A null encodedTicketId or agentId skips that filter. For example, agentId 5
                // keeps only tasks having an agent row with AgentId 5. The Includes fill the
                // navigation properties before mapping.
                var tickets = await _taskDB.TasksTasks
                .Include(t => t.TasksTaskAgents)
                .Include(t => t.TasksTaskWatchers)
                .Include(t => t.TasksTaskActivities)
                .Include(t => t.TasksTaskAttachments)
                .Include(t => t.Progress)
                    .ThenInclude(p => p.TasksTaskProgressTranslations)
                .Include(t => t.Priority)
                    .ThenInclude(p => p.TasksTaskPriorityTranslations)
                .Include(t => t.TaskSolutionType)
                    .ThenInclude(s => s.TasksTaskSolutionTypeTrs)
                .Include(t => t.TasksTaskKanbanOrders)
                .Include(t => t.TasksTaskSolutionValue)
                .Where(t => t.UnitId == unitId &&
           (encodedTicketId == null || t.EncodedTicketId == encodedTicketId) &&
            (agentId == null || t.TasksTaskAgents.Any(a => a.AgentId == agentId)))

                .ToListAsync();

              // Runs in memory after ToListAsync, so Map is a plain C# call per task rather than
              // part of the SQL query.
              var tasksList= tickets.Select(t => Map(t, langId, agentsDictionary))
                .ToList();

                return tasksList;
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception carrying only the original message. The original
                // exception type and inner exception are not kept.
                throw new Exception(ex.Message);
            }

        }
    }
}
