/*
 * Declares a per-user permission check, plus methods to load a user's entries from an
 * IApplicationDbContext and to invalidate them.
 */
using PELVAVIOTasksDB.Models;

namespace DordeTro.Interfaces.Common.Roles
{
    public interface IPermissionsCacheService
    {
        bool HasPermission(int userId, string permission);
        void InvalidateUserPermissions(int userId);
        void SetUserPermissions(int userId, IApplicationDbContext dbContext);
    }
}
