/*
 * Reads task progress data for one unit through the _taskDB context. One query lists progress
 * entries with names in a requested language. The other gives, for each other user in the unit,
 * counts of progress records that the calling user sent to them. Both run as database queries and
 * load their results with ToListAsync.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        public async Task<List<TaskProgressDTO>> GetTaskProgressesAsync(int unitId, int langId)
        {
            // Entry 3 is left out. The name comes from a subquery on ProgressTypeId and
            // LanguageId; when no translation matches, FirstOrDefault yields null and Type is used
            // instead.
            return await _taskDB.TasksTaskProgresses
                .Include(t => t.TasksTaskProgressTranslations)
                .Where(p => p.UnitId == unitId && p.Id != 3) 
                .Select(p => new TaskProgressDTO
                {
                    Id = p.Id,
                    Name = _taskDB.TasksTaskProgressTranslations
                        .Where(tr => tr.ProgressTypeId == p.Id && tr.LanguageId == langId)
                        .Select(tr => tr.Name)
                        .FirstOrDefault() ?? p.Type
                })
                .ToListAsync();
        }

        public async Task<List<UserTaskCountsDTO>> GetUsersTasksCountsAsync(int userId, int unitId)
        {
            // User ids are stored wrapped in underscores, so user 42 becomes "_42_". FromUserId
            // and ToUserId are matched against this exact form.
            var meId = $"_{userId}_";

            // The caller is left out of the list. CountTaskMe counts all records from the caller
            // to that user, whatever their ProgressType. The other counts filter on 0, 1, 3, 4 or
            // 5, so any other value appears only in CountTaskMe.
            return await _taskDB.UsersViews
                .Where(u => u.Id != userId && u.UnitId == unitId)
                .Select(u => new UserTaskCountsDTO
                {
                    Id = u.Id,
                    Name = u.UserName,
                    CountTaskMe = _taskDB.TasksTaskProgresses.Count(p =>
                        p.ToUserId == "_" + u.Id + "_" && p.FromUserId == meId),
                    CountTaskOfMeNotStarted = _taskDB.TasksTaskProgresses.Count(p =>
                        p.FromUserId == meId && p.ToUserId == "_" + u.Id + "_" && p.ProgressType == 0),
                    CountTaskOfMeOnProgress = _taskDB.TasksTaskProgresses.Count(p =>
                        p.FromUserId == meId && p.ToUserId == "_" + u.Id + "_" && p.ProgressType == 1),
                    CountTaskOfMeDone = _taskDB.TasksTaskProgresses.Count(p =>
                        p.FromUserId == meId && p.ToUserId == "_" + u.Id + "_" && p.ProgressType == 3),
                    CountTaskOfMeDelayed = _taskDB.TasksTaskProgresses.Count(p =>
                        p.FromUserId == meId && p.ToUserId == "_" + u.Id + "_" && p.ProgressType == 4),
                    CountTaskOfMeCanceled = _taskDB.TasksTaskProgresses.Count(p =>
                        p.FromUserId == meId && p.ToUserId == "_" + u.Id + "_" && p.ProgressType == 5)
                })
                .ToListAsync();
        }
    }
}
