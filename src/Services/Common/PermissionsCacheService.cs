/*
 * Keeps each user's permission names in the memory cache for 20 minutes under a key built from the
 * user id. SetUserPermissions is the only step that reads the database: it follows the user's
 * roles to their permissions and stores the distinct names. HasPermission reads only the cache, so
 * a user whose entry was never set, has expired or was invalidated is denied until
 * SetUserPermissions runs again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using DordeTro.Interfaces.Common.Roles;
using PELVAVIOTasksDB.Models;

namespace DordeTro.Services.Common
{
    public class PermissionsCacheService : IPermissionsCacheService
    {
        private readonly IMemoryCache _cache;
        /// <summary>
        /// Passing a TimeSpan to Set makes this an absolute expiry counted from the moment of
        /// storing; reading the entry does not extend it.
        /// </summary>
        private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(20);
        private const string CacheKeyPrefix = "user_permissions_";

        public PermissionsCacheService(IMemoryCache cache)
        {
            _cache = cache;
        }

        public bool HasPermission(int userId, string permission)
        {
            var userPermissions = GetUserPermissions(userId);

            // A missing entry makes GetUserPermissions return null, which turns into false here.
            // The match is exact and case-sensitive.
            return userPermissions?.Contains(permission) ?? false;
        }

        private HashSet<string>? GetUserPermissions(int userId)
        {
            string cacheKey = $"{CacheKeyPrefix}{userId}";
            return _cache.Get<HashSet<string>>(cacheKey);
        }

        public void SetUserPermissions(int userId, IApplicationDbContext dbContext)
        {
            // SelectMany flattens each role's permission names, so a permission granted by two
            // roles appears twice in this list; the HashSet built below drops the duplicate.
            var userPermissions = dbContext.TasksUserRoles
                   .Include(ur => ur.Role)
                       .ThenInclude(r => r.TasksRolePermissions)
                           .ThenInclude(rp => rp.Permission)
                   .Where(ur => ur.UserId == userId)
                   .SelectMany(ur => ur.Role.TasksRolePermissions.Select(rp => rp.Permission.Name))
                   .ToList();

            string cacheKey = $"{CacheKeyPrefix}{userId}";
            _cache.Set(cacheKey, new HashSet<string>(userPermissions), CacheDuration);
        }

        public void InvalidateUserPermissions(int userId)
        {
            string cacheKey = $"{CacheKeyPrefix}{userId}";
            _cache.Remove(cacheKey);
        }
    }
}
