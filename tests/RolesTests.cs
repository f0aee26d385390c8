/*
 * Tests the role and permission service together with the permissions cache.
 * StartWithPermissionsAsync seeds three permissions with ids 1 to 3 and a units-view row for the
 * test unit. Role builds a role DTO in that unit with the given permission ids, Upsert saves it
 * and returns the role id, and Has asks the cache whether a user holds a permission by name. The
 * tests check listing and reading back, assignment to users, that an assigned role cannot be
 * deleted, filling and dropping the cache, replacement on upsert, and the answers given for
 * unknown ids.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using PELVAVIOAuthService.DTOs.Common.Permissions;
using PELVAVIOAuthenticatorDB.Models.User;
using PELVAVIOTasksDB.Models;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.Interfaces.Common.Roles;

namespace DordeTro.Tests;

public class RolesTests
{
    private static async Task<TestHost> StartWithPermissionsAsync()
    {
        var host = await TestHost.StartAsync();
        await host.Db(db =>
        {
            // Ids 1 to 3 are what Role refers to. The names are what the cache checks and the
            // simplified views report. Only permission 1 has a description.
            db.TasksPermissions.AddRange(
                new TasksPermission { Id = 1, Name = "tasks.read", Description = "Read" },
                new TasksPermission { Id = 2, Name = "tasks.write" },
                new TasksPermission { Id = 3, Name = "tasks.delete" });
            db.UnitsViews.Add(new UnitsView { Id = TestHost.Unit });
            return Task.CompletedTask;
        });
        return host;
    }

    /// <summary>
    /// An id of 0 makes Upsert create a new role. The description is the name plus " role", which
    /// GetRoleWithPermissionAsync reads back as Editor role. Permissions carry only their ids.
    /// </summary>
    private static RolePermissionsDTO Role(int id, string name, params int[] permissionIds) => new()
    {
        Role = new RoleDTO { Id = id, Name = name, Description = name + " role", UnitId = TestHost.Unit },
        Permissions = permissionIds.Select(p => new PermissionDTO { Id = p }).ToList(),
    };

    private static Task<int> Upsert(TestHost host, RolePermissionsDTO role) =>
        host.Run<IRolesService, int>(s => s.UpsertRolePermissionsAsync(role));

    /// <summary>
    /// Queries the cache directly, with no database read in between, so the result reflects only
    /// what the role calls left cached.
    /// </summary>
    private static bool Has(TestHost host, int userId, string permission) =>
        host.Services.GetRequiredService<IPermissionsCacheService>().HasPermission(userId, permission);

    [Fact]
    public async Task RoleSavedWithTwoPermissionsIsListedForItsUnitAndReadBackWithThem()
    {
        await using var host = await StartWithPermissionsAsync();

        var id = await Upsert(host, Role(0, "Editor", 1, 2));

        var roles = await host.Run<IRolesService, List<RoleDTO>>(s => s.GetAllUnitRolesAsync(TestHost.Unit));
        Assert.Equal(("Editor", id), (Assert.Single(roles).Name, roles[0].Id));
        Assert.Empty(await host.Run<IRolesService, List<RoleDTO>>(s => s.GetAllUnitRolesAsync(2)));
        // The page lists the role with only its permission names. The single read-back returns
        // permissions with an Active flag, where exactly ids 1 and 2 are active.
        var page = await host.Run<IRolesService, IEnumerable<RolePermissionsDTO>>(s => s.GetPageAsync(new UserDTO(), TestHost.Unit));
        Assert.Equal(["tasks.read", "tasks.write"], Assert.Single(page).Permissions!.Select(p => p.Name).Order());
        var read = await host.Run<IRolesService, RolePermissionsDTO>(s => s.GetRoleWithPermissionAsync(id));
        Assert.Equal("Editor role", read.Role!.Description);
        Assert.Equal([1, 2], read.Permissions!.Where(p => p.Active).Select(p => p.Id).Order());
        var forRole = await host.Run<IRolesService, List<PermissionDTO>>(s => s.GetPermissionsForRoleAsync(id));
        Assert.Equal(["tasks.read", "tasks.write"], forRole.Select(p => p.Name).Order());
        // Unlike the role read-back, the full permission list marks none of the three permissions
        // as active.
        var all = await host.Run<IRolesService, List<PermissionDTO>>(s => s.GetAllPermissionsAsync());
        Assert.Equal(3, all.Count(p => !p.Active));

        // Deleting an unassigned role also removes its role-permission rows, leaving that table
        // empty.
        Assert.True(await host.Run<IRolesService, bool>(s => s.DeleteAsync(id)));
        Assert.Empty(await host.Run<IRolesService, List<RoleDTO>>(s => s.GetAllUnitRolesAsync(TestHost.Unit)));
        await host.Db(async db => Assert.Equal(0, await db.TasksRolePermissions.CountAsync()));
    }

    [Fact]
    public async Task RoleAssignedToUserIsReadBackWithItsPermissionsAndOnTheUnitsUserPage()
    {
        await using var host = await StartWithPermissionsAsync();
        await host.AddUsers(7, 8);
        var id = await Upsert(host, Role(0, "Editor", 1, 2));

        // Assignment returns true and is read back as user 7 with the new role id. The simplified
        // view gives the role name and its two permission names.
        Assert.True(await host.Run<IRolesService, bool>(s => s.UpsertRoleForUserAsync(7, id)));

        var assigned = await host.Run<IRolesService, UserRoleDTO>(s => s.GetRoleAssignedToUserAsync(7));
        Assert.Equal((7, id), (assigned.UserId, assigned.RoleId));
        var simplified = await host.Run<IRolesService, RolePermissionsSimplifiedDTO>(s => s.GetRoleWithPermissionsForUserAsync(7));
        Assert.Equal("Editor", simplified.RoleName);
        Assert.Equal(["tasks.read", "tasks.write"], simplified.Permissions.Order());
        // Both users seeded by AddUsers are listed for the unit. User 7 carries the name, email
        // and role from the seeded records, and user 8 has no role, so its RolePermissions is
        // null. Another unit lists nobody.
        var users = await host.Run<IRolesService, List<UserApplicationRole>>(s => s.GetPageUserByUnitAsync(TestHost.Unit));
        Assert.Equal([7, 8], users.Select(u => u.UserId).Order());
        var seven = users.Single(u => u.UserId == 7);
        Assert.Equal(("First7 Last7", "user7@example.test", "Editor"), (seven.UserName, seven.UserEmail, seven.RolePermissions!.Role!.Name));
        Assert.Null(users.Single(u => u.UserId == 8).RolePermissions);
        Assert.Empty(await host.Run<IRolesService, List<UserApplicationRole>>(s => s.GetPageUserByUnitAsync(2)));

        // After the role is removed from the user, the assignment reads back as null.
        Assert.True(await host.Run<IRolesService, bool>(s => s.DeleteRoleForUserAsync(7)));
        Assert.Null(await host.Run<IRolesService, UserRoleDTO>(s => s.GetRoleAssignedToUserAsync(7)));
    }

    [Fact]
    public async Task AssignedRoleGrantsItsPermissionsAndCannotBeDeletedUntilTheUserLosesIt()
    {
        await using var host = await StartWithPermissionsAsync();
        await host.AddUsers(7);
        var id = await Upsert(host, Role(0, "Editor", 1, 2));

        // Assigning the role fills the cache straight away, with no explicit cache call: write is
        // granted and delete is not.
        await host.Run<IRolesService, bool>(s => s.UpsertRoleForUserAsync(7, id));
        Assert.True(Has(host, 7, "tasks.write"));
        Assert.False(Has(host, 7, "tasks.delete"));

        // While the role is assigned, DeleteAsync returns false and the role stays listed. Once
        // the user loses it, the cache stops granting write and the delete succeeds.
        Assert.False(await host.Run<IRolesService, bool>(s => s.DeleteAsync(id)));
        Assert.Single(await host.Run<IRolesService, List<RoleDTO>>(s => s.GetAllUnitRolesAsync(TestHost.Unit)));

        await host.Run<IRolesService, bool>(s => s.DeleteRoleForUserAsync(7));
        Assert.False(Has(host, 7, "tasks.write"));
        Assert.True(await host.Run<IRolesService, bool>(s => s.DeleteAsync(id)));
    }

    [Fact]
    public async Task CacheIsSetFromTheContextAndDroppedOnInvalidateOrWhenTheRolesPermissionsChange()
    {
        await using var host = await StartWithPermissionsAsync();
        await host.AddUsers(7);
        var id = await Upsert(host, Role(0, "Editor", 1, 2));
        // The user-role row is written directly to the database, not through
        // UpsertRoleForUserAsync, so the cache starts empty and the first check is false.
        await host.Db(db => { db.TasksUserRoles.Add(new TasksUserRole { UserId = 7, RoleId = id }); return Task.CompletedTask; });
        var cache = host.Services.GetRequiredService<IPermissionsCacheService>();
        // Fills the cache for user 7 from a context in a fresh scope that is disposed at once. The
        // checks that follow run with that scope already gone.
        void Set() { using var scope = host.Services.CreateScope(); cache.SetUserPermissions(7, scope.ServiceProvider.GetRequiredService<IApplicationDbContext>()); }

        Assert.False(cache.HasPermission(7, "tasks.read"));
        Set();
        Assert.True(cache.HasPermission(7, "tasks.read"));
        cache.InvalidateUserPermissions(7);
        Assert.False(cache.HasPermission(7, "tasks.read"));

        Set();
        // Re-saving the role with only permission 3 drops user 7's cached permissions, so read is
        // false. After Set reloads them, read is still absent and delete is granted.
        await Upsert(host, Role(id, "Editor", 3));
        Assert.False(cache.HasPermission(7, "tasks.read"));
        Set();
        Assert.Equal((false, true), (cache.HasPermission(7, "tasks.read"), cache.HasPermission(7, "tasks.delete")));
    }

    [Fact]
    public async Task UpsertOfAnExistingRoleReplacesItsFieldsAndPermissionSetAndAnUnknownIdCreatesANewRole()
    {
        await using var host = await StartWithPermissionsAsync();
        var id = await Upsert(host, Role(0, "Editor", 1, 2));

        // Upserting an existing id keeps that id and replaces the name and the permission set, so
        // {1, 2} becomes {2, 3}.
        Assert.Equal(id, await Upsert(host, Role(id, "Writer", 2, 3)));
        var read = await host.Run<IRolesService, RolePermissionsDTO>(s => s.GetRoleWithPermissionAsync(id));
        Assert.Equal("Writer", read.Role!.Name);
        Assert.Equal([2, 3], read.Permissions!.Select(p => p.Id).Order());

        // A role sent with no permission list ends up with no permissions at all.
        Assert.Equal(id, await Upsert(host, new RolePermissionsDTO { Role = new RoleDTO { Id = id, Name = "Bare", UnitId = TestHost.Unit } }));
        Assert.Empty(await host.Run<IRolesService, List<PermissionDTO>>(s => s.GetPermissionsForRoleAsync(id)));

        // A DTO with no Role returns 0. An unknown id such as 500 creates a new role under a
        // different id, so the unit ends up holding only Bare and Other.
        Assert.Equal(0, await Upsert(host, new RolePermissionsDTO()));
        var other = await Upsert(host, Role(500, "Other", 1));
        Assert.NotEqual(500, other);
        Assert.Equal(["Bare", "Other"], (await host.Run<IRolesService, List<RoleDTO>>(s => s.GetAllUnitRolesAsync(TestHost.Unit))).Select(r => r.Name).Order());
    }

    [Fact]
    public async Task ReassigningAUserReplacesTheRoleAndItsCachedPermissions()
    {
        await using var host = await StartWithPermissionsAsync();
        await host.AddUsers(7);
        var editor = await Upsert(host, Role(0, "Editor", 1, 2));
        var cleaner = await Upsert(host, Role(0, "Cleaner", 3));

        // Reassigning replaces the single user-role row instead of adding a second one. The cache
        // switches to the new role's permissions, and the old role, now unassigned, can be
        // deleted.
        await host.Run<IRolesService, bool>(s => s.UpsertRoleForUserAsync(7, editor));
        await host.Run<IRolesService, bool>(s => s.UpsertRoleForUserAsync(7, cleaner));

        await host.Db(async db => Assert.Equal(cleaner, (await db.TasksUserRoles.SingleAsync()).RoleId));
        Assert.Equal((false, true), (Has(host, 7, "tasks.write"), Has(host, 7, "tasks.delete")));
        Assert.True(await host.Run<IRolesService, bool>(s => s.DeleteAsync(editor)));
    }

    [Fact]
    public async Task UnknownIdsAreAnsweredWithFalseNullOrEmpty()
    {
        await using var host = await StartWithPermissionsAsync();

        // Nothing with id 99 exists, so each call answers with its empty value.
        // GetRoleWithPermissionAsync still returns an object, with a null Role and an empty
        // permission list.
        Assert.False(await host.Run<IRolesService, bool>(s => s.DeleteAsync(99)));
        Assert.False(await host.Run<IRolesService, bool>(s => s.DeleteRoleForUserAsync(99)));
        Assert.Null(await host.Run<IRolesService, UserRoleDTO>(s => s.GetRoleAssignedToUserAsync(99)));
        Assert.Null(await host.Run<IRolesService, RolePermissionsSimplifiedDTO>(s => s.GetRoleWithPermissionsForUserAsync(99)));
        Assert.Empty(await host.Run<IRolesService, List<PermissionDTO>>(s => s.GetPermissionsForRoleAsync(99)));
        var read = await host.Run<IRolesService, RolePermissionsDTO>(s => s.GetRoleWithPermissionAsync(99));
        Assert.Null(read.Role);
        Assert.Empty(read.Permissions!);
    }
}
