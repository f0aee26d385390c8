// The host's part and no more: settings pointing at a SQLite file and at the stand-in server on
// 127.0.0.1, AddServicesDorriLor with the document stand-ins, the database created and one user
// inserted; then one task is created, finished with a text solution and read back.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PELVAVIODocumentManagementSystem_Backend;
using PELVAVIOTasksDB.Contexts;
using PELVAVIOTasksDB.Models.ContextGeneral;
using DordeTro.Configurations;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;
using StandIns;

// Every run gets a fresh temporary folder, so the SQLite file and the document folders start
// empty.
var dir = Directory.CreateTempSubdirectory("dordetro-example-").FullName;
// DocumentStore:Root is read by each DiskDocumentService. Without it, each instance would pick its
// own random temporary folder and the instances would not share files.
var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
{
    ["ConnectionStrings:TasksDB"] = $"Data Source={Path.Combine(dir, "tasks.db")}",
    ["DocumentStore:Root"] = Path.Combine(dir, "documents"),
}).Build();
// The server starts before the URL settings are set because BaseUrl is only known once it runs.
// Its DiskDocumentService is a separate instance from the one registered below; the two share
// files only through the root folder.
await using var server = await StandInServer.StartAsync(new DiskDocumentService(configuration), []);
// The URLs are written into the configuration after it was built. It is the same object that is
// registered below, so the services built there see these keys.
configuration["ASSETMANAGEMENT_URL"] = server.BaseUrl + "assetmanagement_api/";
configuration["TICKETING_URL"] = server.BaseUrl;

await using var services = new ServiceCollection()
    .AddSingleton<IConfiguration>(configuration)
    .AddServicesDorriLor(configuration)
    .AddDocumentServiceStandIn()
    .BuildServiceProvider();

const int unitId = 1, userId = 10;
using (var scope = services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
    db.Database.EnsureCreated();
    // Ids are given by hand because both views use ValueGeneratedNever. The user and the person
    // share id 10, and the user belongs to unit 1.
    db.PersonsViews.Add(new PersonsView { Id = userId, FirstName = "Ada", LastName = "Lovelace" });
    db.UsersViews.Add(new UsersView { Id = userId, PersonId = userId, UnitId = unitId, UserName = "ada", IsActive = true });
    db.SaveChanges();
}

using (var scope = services.CreateScope())
{
    var tasks = scope.ServiceProvider.GetRequiredService<ITasksService>();
    // TaskSolutionTypeId 1 matches the seeded solution type File, and the one agent is the user
    // inserted above.
    var taskId = await tasks.AddTask(new TaskAddDTO
    {
        Subject = "Prepare the monthly report",
        TaskSolutionTypeId = 1,
        Agents = [new TaskAgentDTO { Id = userId }],
        Activities = [new TaskActivityDTO { Description = "Collect the figures" }, new TaskActivityDTO { Description = "Write the summary" }],
    }, userId, [], unitId, null);

    // A failed Result becomes an exception carrying the error's description, so the reads below
    // run only after a successful finish.
    var finished = await tasks.FinishTaskAsync(taskId, "Report sent to the board");
    if (finished.IsFailure) throw new InvalidOperationException(finished.Error.Description);

    var task = await tasks.GetTaskById(taskId, unitId, 1);
    Console.WriteLine($"Task {task.Id}: {task.Subject}");
    Console.WriteLine($"  finished: {task.IsFinished}");
    Console.WriteLine($"  solution: {task.Solution?.StringValue}");
    foreach (var activity in task.Activities!)
        Console.WriteLine($"  [{(activity.IsFinished ? "x" : " ")}] {activity.Description}");

    var now = DateTime.UtcNow;
    // The window spans one day either side of now, so the task just created falls inside it.
    var count = await tasks.DashboardNumberOfTasks(now.AddDays(-1), now.AddDays(1), unitId);
    Console.WriteLine($"Tasks of unit {unitId} on the dashboard: {count}");
}
