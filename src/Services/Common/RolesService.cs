/*
 * Manages roles, the permission links of each role and the role link of each user, and keeps a
 * per-user permissions cache in step with those writes. Read methods project entities straight
 * into DTOs inside the query. Write methods change rows through the context's Instance, commit
 * with SaveChangesAsync, and only then invalidate the cache entries of the users concerned. Each
 * lookup by user reads the first matching TasksUserRole row, so a user is handled as having one
 * role. Saving a role's permissions replaces its whole set: the old links are deleted, then the
 * new ones are inserted.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PELVAVIOAuthService.DTOs.Common.Permissions;
using PELVAVIOAuthenticatorDB.Models.User;
using DordeTro.Interfaces.Common.Roles;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;


namespace DordeTro.Services.Common;

public class RolesService : IRolesService
{
    /// <summary>
    /// Queries go through the typed sets, while removals and saves go through Instance.
    /// </summary>
    private readonly IApplicationDbContext _context;
    /// <summary>
    /// Holds permissions keyed by user ID. Every write that can change what a user may do
    /// invalidates that user's entry.
    /// </summary>
    private readonly IPermissionsCacheService _permissionsCacheService;

    public RolesService(IApplicationDbContext dbContext, IPermissionsCacheService permissionsCacheService)
    {
        _context = dbContext;
        _permissionsCacheService = permissionsCacheService;
    }

    public async Task<bool> DeleteAsync(int id)
    {
        // If no role has this id, the method falls through and returns false.
        TasksRole? role = await _context.TasksRoles.FirstOrDefaultAsync(r => r.Id == id);

        if (role != null)
        {
            List<TasksUserRole> roleUsers = await _context.TasksUserRoles
                .Where(u => u.RoleId == role.Id)
                .ToListAsync();

            // A role that is still assigned to any user is not deleted: the call returns false and
            // nothing is removed.
            if (roleUsers.Count > 0)
            {
                return false;
            }

            List<TasksRolePermission> rolePermissions = await _context.TasksRolePermissions
                .Where(p => p.RoleId == role.Id)
                .ToListAsync();

            // Obtén los IDs de usuarios afectados antes de borrar
            List<int> affectedUsers = await _context.TasksUserRoles
                .Where(ur => ur.RoleId == id)
                .Select(ur => ur.UserId)
                .ToListAsync();

            if (rolePermissions.Count > 0)
            {
                // The permission links are marked for removal before the role, so both deletes are
                // committed by the single save below.
                foreach (TasksRolePermission rolePermission in rolePermissions)
                    _context.Instance.Remove(rolePermission);
            }

            _context.Instance.Remove(role);
            // One save commits the link removals and the role removal together.
            await _context.Instance.SaveChangesAsync();
            // Invalida la caché de cada usuario afectado
            foreach (var userId in affectedUsers)
            {
                _permissionsCacheService.InvalidateUserPermissions(userId);
            }
            return true;
        }

        return false;
    }

    public async Task<bool> DeleteRoleForUserAsync(int userId)
    {
        // Only the first user-role row for the user is removed. A user with no row gets false.
        TasksUserRole? userRole = await _context.TasksUserRoles.FirstOrDefaultAsync(u => u.UserId == userId);
        if (userRole != null)
        {
            _context.Instance.Remove(userRole);
            await _context.Instance.SaveChangesAsync();
            // The cache is invalidated after the save, so the row is already gone when the entry
            // is next loaded.
            _permissionsCacheService.InvalidateUserPermissions(userId);
            return true;
        }

        return false;
    }

    public async Task<List<PermissionDTO>> GetAllPermissionsAsync()
    {
        // Every permission is listed with Active false. The per-role queries below mark their
        // linked permissions Active true instead.
        return await _context.TasksPermissions
            .Select(p => new PermissionDTO
            {
                Id = p.Id,
                Name = p.Name,
                Description = p.Description,
                Active = false
            })
            .ToListAsync();
    }

    public async Task<List<RoleDTO>> GetAllUnitRolesAsync(int unitId)
    {
        return await _context.TasksRoles
            .Where(r => r.UnitId == unitId)
            .Select(r => new RoleDTO
            {
                Id = r.Id,
                Name = r.Name,
                Description = r.Description,
                UnitId = r.UnitId
            })
            .ToListAsync();
    }

    public async Task<IEnumerable<RolePermissionsDTO>> GetPageAsync(UserDTO currentUser, int unitId)
    {
        // Returns one entry per role of the unit, each with its linked permissions marked Active
        // true. A role with no links gets an empty list.
        return await _context.TasksRoles
            .Where(role => role.UnitId == unitId)
            .Select(role => new RolePermissionsDTO
            {
                Role = new RoleDTO
                {
                    Id = role.Id,
                    Name = role.Name,
                    Description = role.Description,
                    UnitId = role.UnitId
                },
                Permissions = role.TasksRolePermissions
                .Select(rp => new PermissionDTO
                {
                    Id = rp.Permission.Id,
                    Name = rp.Permission.Name,
                    Description = rp.Permission.Description,
                    Active = true
                }).ToList()
            })
            .ToListAsync();
    }

    public async Task<List<UserApplicationRole>> GetPageUserByUnitAsync(int unitId)
    {
        // The inner join leaves out users with no matching person row. UserName is the first and
        // last name joined by a single space.
        var result = await _context.UsersViews
            .Join(_context.PersonsViews, user => user.PersonId, person => person.Id, (user, person) => new { user, person })
            .Where(a => a.user.UnitId == unitId)
            .Select(h => new UserApplicationRole
            {
                UserId = (int)h.user.Id,
                UserName = h.person.FirstName + " " + h.person.LastName,
                UserEmail = h.user.EmailAddress != null ? h.user.EmailAddress : null,
                UnitId = h.user.UnitId
            })
            .ToListAsync();

        // Each user triggers one more query for their first role link. RolePermissions stays null
        // when the user has no role, or when the role's unit has no UnitsViews row. Only Role is
        // filled and Permissions is not.
        foreach (var elem in result)
        {
            elem.RolePermissions = await _context.TasksUserRoles
                .Join(_context.UnitsViews, ur => ur.Role.UnitId, u => u.Id,
                    (ur, u) => new { ur, u })
                .Where(joined => joined.ur.UserId == elem.UserId)
                .Select(joined => new RolePermissionsDTO
                {
                    Role = new RoleDTO
                    {
                        Id = joined.ur.Role.Id,
                        Name = joined.ur.Role.Name,
                        UnitId = joined.ur.Role.UnitId,
                        Description = joined.ur.Role.Description
                    }
                })
                .FirstOrDefaultAsync();
        }

        return result;

    }

    public async Task<List<PermissionDTO>> GetPermissionsForRoleAsync(int roleId)
    {
        // Returns an empty list when the role is unknown or has no links.
        List<PermissionDTO> permissions = await _context.TasksRolePermissions
            .Where(p => p.RoleId == roleId)
            .Select(rp => new PermissionDTO
            {
                Id = rp.Permission.Id,
                Name = rp.Permission.Name,
                Description = rp.Permission.Description,
                Active = true
            })
            .ToListAsync();

        return permissions;
    }

    public async Task<UserRoleDTO> GetRoleAssignedToUserAsync(int userId)
    {
        // The result is null when the user has no role row.
        UserRoleDTO? userRoleDTO = await _context.TasksUserRoles
            .Where(u => u.UserId == userId)
            .Select(u => new UserRoleDTO
            {
                UserId = u.UserId,
                RoleId = u.RoleId
            })
            .FirstOrDefaultAsync();

        return userRoleDTO;
    }

    public async Task<RolePermissionsDTO> GetRoleWithPermissionAsync(int roleId)
    {
        // If no role matches, Role is null, but the DTO is still returned with whatever permission
        // links exist for that id.
        RoleDTO? role = await _context.TasksRoles
            .Where(r => r.Id == roleId)
            .Select(r => new RoleDTO
            {
                Id = r.Id,
                Name = r.Name,
                Description = r.Description,
                UnitId = r.UnitId
            })
            .FirstOrDefaultAsync();

        List<PermissionDTO> permissions = await _context.TasksRolePermissions
            .Where(p => p.RoleId == roleId)
            .Select(rp => new PermissionDTO
            {
                Id = rp.Permission.Id,
                Name = rp.Permission.Name,
                Description = rp.Permission.Description,
                Active = true
            })
            .ToListAsync();

        return new RolePermissionsDTO
        {
            Role = role,
            Permissions = permissions
        };
    }

    public async Task<RolePermissionsSimplifiedDTO?> GetRoleWithPermissionsForUserAsync(int userId)
    {
        var userRole = await _context.TasksUserRoles
            .Include(ur => ur.Role)
            .FirstOrDefaultAsync(ur => ur.UserId == userId);
        // A user with no role link yields null.
        if (userRole == null) return null;

        // The role name is read separately. A missing role yields null rather than an empty
        // permission list.
        var roleName = await _context.TasksRoles
            .Where(r => r.Id == userRole.RoleId)
            .Select(r => r.Name)
            .FirstOrDefaultAsync();
        if (roleName == null) return null;
        // Only the permission names are returned. For example, links to permissions named A and B
        // give ["A", "B"].
        List<string> permissionNames = await _context.TasksRolePermissions
            .Where(rp => rp.RoleId == userRole.RoleId)
            .Select(rp => rp.Permission.Name)
            .ToListAsync();
        
        return new RolePermissionsSimplifiedDTO
        {
            RoleName = roleName,
            Permissions = permissionNames
        };
    }

    public async Task<bool> UpsertRoleForUserAsync(int userId, int roleId)
    {
        // An existing row is updated in place, otherwise one is added. This keeps a user who had
        // at most one row at one row.
        TasksUserRole? userRole = await _context.TasksUserRoles.FirstOrDefaultAsync(u => u.UserId == userId);
        
        if (userRole != null)
            userRole.RoleId = roleId;
        else
            await _context.TasksUserRoles.AddAsync(new TasksUserRole { UserId = userId, RoleId = roleId });

        await _context.Instance.SaveChangesAsync();
        // The entry is dropped after the save, then SetUserPermissions is called with the context
        // to fill it again for the new role.
        _permissionsCacheService.InvalidateUserPermissions(userId);
        _permissionsCacheService.SetUserPermissions(userId, _context);

        // The method returns true on every path that does not throw.
        return true;
    }

    public async Task<int> UpsertRolePermissionsAsync(RolePermissionsDTO rolePermissions)
    {
        // A null DTO or a null Role returns 0 without touching the database.
        if (rolePermissions?.Role == null) return 0;

        // SingleOrDefaultAsync throws if more than one role has this id. An id that matches no
        // role creates a new role, and the supplied id is not used for it.
        TasksRole? existingRole = await _context.TasksRoles.SingleOrDefaultAsync(r => r.Id == rolePermissions.Role.Id);
        if (existingRole == null)
        {
            existingRole = new TasksRole
            {
                Name = rolePermissions.Role.Name,
                UnitId = rolePermissions.Role.UnitId,
                Description = rolePermissions.Role.Description
            };
            await _context.TasksRoles.AddAsync(existingRole);
            // Saving here lets the database assign existingRole.Id, which the new permission links
            // below need.
            await _context.Instance.SaveChangesAsync();
        }
        else
        {
            // --- Actualizar role ---
            existingRole.Name = rolePermissions.Role.Name;
            existingRole.UnitId = rolePermissions.Role.UnitId;
            existingRole.Description = rolePermissions.Role.Description;

            // All current links are deleted and saved before the new set is inserted. For example,
            // a role with permissions {1,2,3} saved with {2,4} loses all three links and then gets
            // {2,4}.
            List<TasksRolePermission> oldPerms = await _context.TasksRolePermissions.Where(rp => rp.RoleId == existingRole.Id).ToListAsync();

            if (oldPerms.Count > 0)
                foreach (TasksRolePermission perm in oldPerms)
                    _context.Instance.Remove(perm);

            await _context.Instance.SaveChangesAsync();

            // Invalida la caché de cada usuario afectado
            List<int> affectedUsers = await _context.TasksUserRoles
                .Where(ur => ur.RoleId == rolePermissions.Role.Id)
                .Select(ur => ur.UserId)
                .ToListAsync();

            foreach (int userId in affectedUsers)
            {
                _permissionsCacheService.InvalidateUserPermissions(userId);
            }
        }

        // When Permissions is null on the update path, the role ends up with no permissions,
        // because its old links were already removed.
        if (rolePermissions.Permissions != null)
        {
            List<TasksRolePermission> newPermissions = rolePermissions.Permissions.Select(perm => new TasksRolePermission
            {
                RoleId = existingRole.Id,
                PermissionId = perm.Id
            }).ToList();

            await _context.TasksRolePermissions.AddRangeAsync(newPermissions);
            await _context.Instance.SaveChangesAsync();

        }
        // Returns the role's id, whether the role was just created or already existed.
        return existingRole.Id;
    }
}
