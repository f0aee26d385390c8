/*
 * Checks that a scope from the host's container resolves each listed service interface, then adds
 * a task and reads it back by id.
 */
using Microsoft.Extensions.DependencyInjection;
using DordeTro.DTOs.Tasks;
using DordeTro.External.Services;
using DordeTro.Interfaces;
using DordeTro.Interfaces.Common.Roles;

namespace DordeTro.Tests;

public class StartTests
{
    [Fact]
    public async Task ContainerResolvesEveryServiceAndATaskSavedInOneScopeIsReadInAnother()
    {
        await using var host = await TestHost.StartAsync();
        using (var scope = host.Services.CreateScope())
        {
            foreach (var type in new[] { typeof(ITasksService), typeof(IEncoderService), typeof(ITaskTemplateService), typeof(IFileManagerTasks),
                         typeof(ICalendarService), typeof(IRolesService), typeof(IPermissionsCacheService), typeof(ITicketingApi) })
            {
                // GetRequiredService throws if a type is not registered, so the NotNull assert
                // catches a registration that yields null.
                Assert.NotNull(scope.ServiceProvider.GetRequiredService(type));
            }
        }
        await host.AddUsers(7);

        // User 7 is seeded first as the creator. The returned id is then read back in a separate
        // Run call with language 1.
        var id = await host.Run<ITasksService, int>(s => s.AddTask(new TaskAddDTO { Subject = "Saved", TaskSolutionTypeId = 1, Agents = [] }, 7, [], TestHost.Unit, null));

        var task = await host.Run<ITasksService, TaskDTO>(s => s.GetTaskById(id, TestHost.Unit, 1));
        Assert.Equal("Saved", task.Subject);
    }
}
