/*
 * Declares async role operations: listing roles and users by unit, reading, assigning or deleting
 * the role assigned to a user, and reading or upserting a role's permissions.
 */
using PELVAVIOAuthenticatorDB.Models.User;
using PELVAVIOAuthService.DTOs.Common.Permissions;
using UserApplicationRole = PELVAVIOAuthService.DTOs.Common.Permissions.UserApplicationRole;

namespace DordeTro.Interfaces.Common.Roles
{
    public interface IRolesService
    {
        Task<List<RoleDTO>> GetAllUnitRolesAsync(int unitId);
        Task<bool> DeleteRoleForUserAsync(int userId);
        Task<bool> DeleteAsync(int id);
        Task<UserRoleDTO> GetRoleAssignedToUserAsync(int userId);
        Task<IEnumerable<RolePermissionsDTO>> GetPageAsync(UserDTO currentUser, int unitId);
        Task<List<PermissionDTO>> GetAllPermissionsAsync();
        Task<List<PermissionDTO>> GetPermissionsForRoleAsync(int roleId);
        Task<List<UserApplicationRole>> GetPageUserByUnitAsync(int unitId);
        Task<bool> UpsertRoleForUserAsync(int userId, int roleId);
        Task<int> UpsertRolePermissionsAsync(RolePermissionsDTO rolePermissions);
        Task<RolePermissionsDTO> GetRoleWithPermissionAsync(int roleId);
        Task<RolePermissionsSimplifiedDTO> GetRoleWithPermissionsForUserAsync(int userId);
    }
}
