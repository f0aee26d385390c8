/*
 * Registers the tasks database context, an in-memory cache, a Refit HTTP client for the ticketing
 * API and the application services in the dependency injection container. It returns the same
 * collection so that calls can be chained.
 */
namespace DordeTro.Configurations;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PELVAVIOTasksDB.Contexts;
using PELVAVIOTasksDB.Models;
using Refit;
using DordeTro.External;
using DordeTro.External.Services;
using DordeTro.Interfaces;
using DordeTro.Interfaces.Common.Roles;
using DordeTro.Services;
using DordeTro.Services.Common;

public static class DI_Root_DorriLor
{
    public static IServiceCollection AddServicesDorriLor(
        this IServiceCollection services, IConfiguration configuration)
    {
        // The tasks database, from the connection string "TasksDB".
        services.AddDbContext<ApplicationDbContext>(options =>
            options.UseSqlite(configuration.GetConnectionString("TasksDB")));
        // IApplicationDbContext resolves to the same scoped ApplicationDbContext instance, so code
        // using either type within one scope shares a single change tracker.
        services.AddScoped<IApplicationDbContext>(sp => sp.GetRequiredService<ApplicationDbContext>());
        services.AddMemoryCache();

        // The ticketing service's client, at the address "TICKETING_URL", passing the caller's
        // Authorization header on.
        services.AddHttpContextAccessor();
        // The handler must be registered in the container so that AddHttpMessageHandler can
        // resolve it when it builds the client's pipeline.
        services.AddTransient<RefitJwtHandler>();
        services.AddRefitClient<ITicketingApi>()
            .ConfigureHttpClient(client => client.BaseAddress = new Uri(configuration["TICKETING_URL"]!))
            .AddHttpMessageHandler<RefitJwtHandler>();

        services.AddScoped<ITasksService, TasksService>();
        services.AddScoped<IEncoderService, EncoderService>();
        services.AddScoped<ITaskTemplateService, TaskTemplateService>();
        services.AddScoped<IFileManagerTasks, FileManagerTasks>();
        services.AddScoped<ICalendarService, CalendarService>();
        services.AddScoped<IRolesService, RolesService>();
        // As a singleton it outlives each request scope, so scoped services such as
        // ApplicationDbContext cannot be injected into it directly.
        services.AddSingleton<IPermissionsCacheService, PermissionsCacheService>();

        return services;
    }
}
