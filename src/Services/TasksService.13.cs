/*
 * Counts a unit's unfinished tasks on which a given user is an assigned agent, grouped by the
 * task's creator and joined to the users view for names, ordered by count descending and then by
 * username.
 */
using Microsoft.EntityFrameworkCore;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using PELVAVIOTasksDB.Models.ContextGeneral;

namespace DordeTro.Services
{
    public partial class TasksService : ITasksService
    {
        public async Task<List<UserTaskCountsDTO>> GetTaskCountsInvolvedAgentsByUserAsync(int userId, int unitId)
        {
            // The agent row must also match the unit, so assignments made under another unit don't
            // count, and each task counts once even if it has several matching agent rows.
            return await (from t in _taskDB.TasksTasks.AsNoTracking()
                          where t.UnitId == unitId
                          && !t.IsFinished
                          && t.TasksTaskAgents.Any(ta => ta.UnitId == unitId && ta.AgentId == userId)
                          group t by t.CreatedBy into g
                          select new
                          {
                              CreatedBy = g.Key,
                              Count = g.Count()
                          }into x
                          join u in _taskDB.UsersViews.AsNoTracking() on x.CreatedBy equals u.Id
                          select new UserTaskCountsDTO
                          {
                              // The join is inner, so creators with no row in UsersViews are left
                              // out of the result entirely.
                              CreatedById = (int)u.Id,
                              CreatedByUsername = u.UserName,
                              Count = x.Count
                          })
                          .OrderByDescending(x => x.Count)
                          .ThenBy(x => x.CreatedByUsername)  // Secondary sorting by username
                          .ToListAsync();
        }
    }
}
