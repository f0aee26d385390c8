using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PELVAVIODocumentManagementSystem_Backend;
using PELVAVIOTasksDB.Contexts;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.Configurations;
using StandIns;

namespace DordeTro.Tests;

/// <summary>
/// The library as a host joins it: a configuration pointing at a new SQLite file and at the
/// stand-in server, AddServicesDorriLor, the document stand-ins, and the database created.
/// </summary>
public sealed class TestHost : IAsyncDisposable
{
    public const int Unit = 1;

    private TestHost(ServiceProvider services, StandInServer server, IConfigurationRoot configuration)
    {
        Services = services;
        Server = server;
        Configuration = configuration;
    }

    public ServiceProvider Services { get; }
    public StandInServer Server { get; }
    public IConfigurationRoot Configuration { get; }

    public static async Task<TestHost> StartAsync(params StandInTicket[] tickets)
    {
        var dir = Directory.CreateTempSubdirectory("dordetro-tests-").FullName;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:TasksDB"] = $"Data Source={Path.Combine(dir, "tasks.db")}",
            ["DocumentStore:Root"] = Path.Combine(dir, "documents"),
        }).Build();
        var server = await StandInServer.StartAsync(new DiskDocumentService(configuration), tickets);
        configuration["ASSETMANAGEMENT_URL"] = server.BaseUrl + "assetmanagement_api/";
        configuration["TICKETING_URL"] = server.BaseUrl;

        var services = new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddServicesDorriLor(configuration)
            .AddDocumentServiceStandIn()
            .BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
        using (var scope = services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
        }
        return new TestHost(services, server, configuration);
    }

    /// <summary>
    /// Runs one call in a scope of its own, as one request would.
    /// </summary>
    public async Task<T> Run<TService, T>(Func<TService, Task<T>> call) where TService : notnull
    {
        using var scope = Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public async Task Db(Func<ApplicationDbContext, Task> work)
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        await work(db);
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// A user of the unit with its person row, as the sign-in part of the product fills them.
    /// </summary>
    public Task AddUsers(params int[] ids) => Db(db =>
    {
        foreach (var id in ids)
        {
            db.PersonsViews.Add(new PersonsView { Id = id, FirstName = $"First{id}", LastName = $"Last{id}" });
            db.UsersViews.Add(new UsersView { Id = id, PersonId = id, UnitId = Unit, UserName = $"user{id}", EmailAddress = $"user{id}@example.test", IsActive = true });
        }
        return Task.CompletedTask;
    });

    public async ValueTask DisposeAsync()
    {
        await Services.DisposeAsync();
        await Server.DisposeAsync();
    }
}
