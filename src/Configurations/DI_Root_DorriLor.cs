namespace DordeTro.Configurations;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using DordeTro.Interfaces;
using DordeTro.Interfaces.Common.Roles;
using DordeTro.Services;
using DordeTro.Services.Common;

public static class DI_Root_DorriLor
{
    public static IServiceCollection AddServicesDorriLor(
        this IServiceCollection services, IConfiguration configuration)
    {
        // Scoped: one instance per request, shared by everything resolved within it.
        services.AddScoped<ITasksService, TasksService>();
        services.AddScoped<IEncoderService, EncoderService>();
        services.AddScoped<ITaskTemplateService, TaskTemplateService>();
        services.AddScoped<IFileManagerTasks, FileManagerTasks>();
        services.AddScoped<ICalendarService, CalendarService>();
        services.AddScoped<IRolesService, RolesService>();
        // Singleton: one cache per process. Its constructor must not take the scoped services
        // above, or scope validation fails.
        services.AddSingleton<IPermissionsCacheService, PermissionsCacheService>();

        return services;
    }
}
