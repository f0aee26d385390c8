/*
 * Reads a unit's task priority and task progress lists from the tasks database, each mapped to
 * DTOs whose name is localized to the requested language and falls back to the entity's own Type
 * text.
 */
using Microsoft.EntityFrameworkCore;
using Refit;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PELVAVIOAuthenticatorDB.Models;
using DordeTro.DTOs;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        #region Referece

        public async Task<List<TaskPriorityDTO>> GetPriorityList(int unitId, int langId)
        {
            // The name comes from a subquery on the translation table for each priority, not from
            // the included navigation; with no row for langId the subquery yields null and ??
            // substitutes p.Type.
            return await _taskDB.TasksTaskPriorities
                .Include(t => t.TasksTaskPriorityTranslations)
                .Where(p => p.UnitId == unitId)
                .Select(p => new TaskPriorityDTO
                {
                    Id = p.Id,
                    Name = _taskDB.TasksTaskPriorityTranslations.Where(tr => tr.PriorityTypeId == p.Id && tr.LanguageId == langId).Select(tr => tr.Name).FirstOrDefault() ?? p.Type,
                    Color = p.Color,
                })
                .ToListAsync();
        }

        public async Task<List<TaskProgressDTO>> GetProgresssList(int unitId, int langId)
        {
            // Same lookup as for priorities, keyed on ProgressTypeId; a unit with no progress rows
            // gives an empty list.
            return await _taskDB.TasksTaskProgresses
                .Include(t => t.TasksTaskProgressTranslations)
                .Where(p => p.UnitId == unitId)
                .Select(p => new TaskProgressDTO
                {
                    Id = p.Id,
                    Name = _taskDB.TasksTaskProgressTranslations.Where(tr => tr.ProgressTypeId == p.Id && tr.LanguageId == langId).Select(tr => tr.Name).FirstOrDefault() ?? p.Type,
                })
                .ToListAsync();
        }
        #endregion
    }
}
