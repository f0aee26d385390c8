/*
 * Checks task attachments, task signatures and the file manager, with stored files readable from
 * local disk. Upload builds an in-memory text form file, so each test can compare a download with
 * a known string through Text. AddTask seeds user 7 and one task in the test unit for the
 * attachment calls to use. The tests cover two attachments from upload to removal, refusal of a
 * wrong unit or unknown id, a finished task's file solution served as its signature, and the file
 * manager creating its Tasks folder and category only once.
 */
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PELVAVIOAuthService.Results;
using PELVAVIODocumentManagementSystem_Backend.Interfaces;
using PELVAVIODocumentManagementSystem_Backend.Models;
using DordeTro.DTOs.Tasks;
using DordeTro.Interfaces;

namespace DordeTro.Tests;

public class DocumentTests
{
    private const int User = 7;
    private const int Unit = TestHost.Unit;

    /// <summary>
    /// Headers must be set before ContentType, because FormFile starts with no header dictionary
    /// and its ContentType setter writes into it.
    /// </summary>
    private static IFormFile Upload(string name, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "files", name)
        {
            Headers = new HeaderDictionary(),
            ContentType = "text/plain"
        };
    }

    private static async Task<int> AddTask(TestHost host)
    {
        await host.AddUsers(User);
        return await host.Run<ITasksService, int>(s => s.AddTask(new TaskAddDTO { Subject = "Docs", TaskSolutionTypeId = 1, Agents = [] }, User, [], Unit, null));
    }

    /// <summary>
    /// Maps a null download to the marker &lt;null&gt;, so a failing assert shows that case instead
    /// of Encoding throwing on null.
    /// </summary>
    private static string Text(byte[]? bytes) => bytes == null ? "<null>" : Encoding.UTF8.GetString(bytes);

    [Fact]
    public async Task TwoAttachmentsDownloadTakeDetailsAndAreRemovedWithTheirFile()
    {
        await using var host = await TestHost.StartAsync();
        var taskId = await AddTask(host);

        // Both files land in folder TASK-{taskId} and come back in upload order with their names.
        var added = await host.Run<ITasksService, List<AttachmentDTO>>(s =>
            s.UploadTaskAttachments([Upload("a.txt", "alpha"), Upload("b.txt", "beta")], taskId, User, Unit));

        Assert.Equal(["a.txt", "b.txt"], added.Select(a => a.Filename));
        Assert.All(added, a => Assert.Equal($"TASK-{taskId}", a.Folder));
        Assert.Equal("alpha", Text(await host.Run<ITasksService, byte[]>(s => s.DownloadTaskAttachment(added[0].Id, Unit))));
        Assert.Equal("beta", Text(await host.Run<ITasksService, byte[]>(s => s.DownloadTaskAttachment(added[1].Id, Unit))));
        Assert.Equal("b.txt", await host.Run<ITasksService, string>(s => s.GetFileName(added[1].Id, Unit)));

        // Details starts as an empty string on an attachment nobody edited. That is why, ordered
        // by id, the expected list begins with an empty string.
        Assert.True(await host.Run<ITasksService, bool>(s => s.UpdateDetails(new AttachmentDetailsDTO { AttachmentId = added[1].Id, Details = "Signed copy" }, Unit)));
        var task = await host.Run<ITasksService, TaskDTO>(s => s.GetTaskById(taskId, Unit, 1));
        Assert.Equal(["", "Signed copy"], task.Attachments!.OrderBy(a => a.Id).Select(a => a.Details));

        // Removing an attachment deletes its stored blob as well as its row. The other
        // attachment's blob and row remain.
        Assert.True(await host.Run<ITasksService, bool>(s => s.RemoveTaskAttachment(added[0].Id, Unit)));
        var blobs = host.Services.GetRequiredService<IAzureBlobService>();
        Assert.Null(await blobs.DownloadFileFromFolder($"TASK-{taskId}", "a.txt", Unit));
        Assert.NotNull(await blobs.DownloadFileFromFolder($"TASK-{taskId}", "b.txt", Unit));
        await host.Db(async db => Assert.Equal([added[1].Id], await db.TasksTaskAttachments.Select(a => a.Id).ToListAsync()));
    }

    [Fact]
    public async Task AttachmentCallsRefuseAnotherUnitAndUnknownIds()
    {
        await using var host = await TestHost.StartAsync();
        var taskId = await AddTask(host);
        var added = await host.Run<ITasksService, List<AttachmentDTO>>(s => s.UploadTaskAttachments([Upload("a.txt", "alpha")], taskId, User, Unit));
        var id = added[0].Id;

        // Each of these three calls returns null: one uses a different unit, one an empty file
        // list, and one a task id that does not exist.
        Assert.Null(await host.Run<ITasksService, List<AttachmentDTO>>(s => s.UploadTaskAttachments([Upload("x.txt", "x")], taskId, User, 2)));
        Assert.Null(await host.Run<ITasksService, List<AttachmentDTO>>(s => s.UploadTaskAttachments([], taskId, User, Unit)));
        Assert.Null(await host.Run<ITasksService, List<AttachmentDTO>>(s => s.UploadTaskAttachments([Upload("x.txt", "x")], taskId + 1, User, Unit)));

        // Each pair is either a real attachment in the wrong unit or an unknown attachment in the
        // right unit. Each call must answer with its own not-found value: the string notFound,
        // null or false.
        foreach (var (att, unit) in new[] { (id, 2), (id + 1, Unit) })
        {
            Assert.Equal("notFound", await host.Run<ITasksService, string>(s => s.GetFileName(att, unit)));
            Assert.Null(await host.Run<ITasksService, byte[]>(s => s.DownloadTaskAttachment(att, unit)));
            Assert.False(await host.Run<ITasksService, bool>(s => s.UpdateDetails(new AttachmentDetailsDTO { AttachmentId = att, Details = "x" }, unit)));
            Assert.False(await host.Run<ITasksService, bool>(s => s.RemoveTaskAttachment(att, unit)));
        }

        // The refused calls left the attachment untouched. Its bytes still download and its
        // Details is still the empty string.
        Assert.Equal("alpha", Text(await host.Run<ITasksService, byte[]>(s => s.DownloadTaskAttachment(id, Unit))));
        await host.Db(async db => Assert.Equal(1, await db.TasksTaskAttachments.CountAsync(a => a.Details == "")));
    }

    [Fact]
    public async Task FileSolutionIsDownloadedAsTheSignature()
    {
        await using var host = await TestHost.StartAsync();
        var taskId = await AddTask(host);

        // Finishing with one file records that file as the solution. The solution's SignatureId is
        // the id that DownloadTaskSignature takes.
        var finished = await host.Run<ITasksService, Result>(s => s.FinishTaskAsync(taskId, [Upload("sign.png", "signature bytes")], Unit, User));
        Assert.True(finished.IsSuccess);

        var task = await host.Run<ITasksService, TaskDTO>(s => s.GetTaskById(taskId, Unit, 1));
        var signId = Assert.IsType<int>(task.Solution?.SignatureId);
        Assert.Equal("signature bytes", Text(await host.Run<ITasksService, byte[]>(s => s.DownloadTaskSignature(signId, Unit, "token"))));
        Assert.Null(await host.Run<ITasksService, byte[]>(s => s.DownloadTaskSignature(signId + 1, Unit, "token")));

        // Moves the asset-management address from ASSETMANAGEMENT_URL to the AppSettings key and
        // blanks the first. The last download returns the same bytes with the address held only
        // under the AppSettings key.
        host.Configuration["AppSettings:PELVAVIOAssetManagementApiUrl"] = host.Configuration["ASSETMANAGEMENT_URL"];
        host.Configuration["ASSETMANAGEMENT_URL"] = "";
        Assert.Equal("signature bytes", Text(await host.Run<ITasksService, byte[]>(s => s.DownloadTaskSignature(signId, Unit, "token"))));
    }

    [Fact]
    public async Task UploadFileCreatesTheTasksCategoryAndFolderOnceAndFindsWhatItStored()
    {
        await using var host = await TestHost.StartAsync();

        // Two uploads through the file manager get different ids, and the second one's version id
        // is 1.
        var first = await host.Run<IFileManagerTasks, (int? id, int? versionId)>(f => f.UploadFile(Upload("one.txt", "first"), Unit, User));
        var second = await host.Run<IFileManagerTasks, (int? id, int? versionId)>(f => f.UploadFile(Upload("two.txt", "second"), Unit, User));

        Assert.NotEqual(first.id, second.id);
        Assert.Equal(1, second.versionId);
        // After two uploads there is exactly one Tasks category and one Tasks folder under the
        // root. The first upload therefore created them and the second reused them.
        var categories = await host.Services.GetRequiredService<ICategoriesService>().GetConfigCategoryByName(Unit, "Tasks");
        var folder = Assert.Single((await host.Services.GetRequiredService<IDocumentManagementServices>().GetFoldersByNameFromRoot(Unit, "Tasks"))!);
        Assert.Single(categories!.Data);

        var found = await host.Run<IFileManagerTasks, FilesFolderListDTO>(f => f.GetFolderById(Unit, User, folder.Id));
        Assert.Equal("Tasks", found.Name);
        // GetFileUrl yields a file URI whose local path holds the stored text.
        // ConvertFormFileToArray returns the whole form file's bytes.
        var url = await host.Run<IFileManagerTasks, string>(f => f.GetFileUrl(second.id!.Value));
        Assert.Equal("second", File.ReadAllText(new Uri(url).LocalPath));
        Assert.Equal("third", Text(await host.Run<IFileManagerTasks, byte[]>(f => f.ConvertFormFileToArray(Upload("three.txt", "third")))));
    }
}
