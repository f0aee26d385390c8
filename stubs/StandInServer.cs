// Stand-in web server for the outside servers this library calls over HTTP, which can't be had
// here: the document service's preview route and the ticketing service's ticket routes. It listens
// on 127.0.0.1 at a free port and answers 401 to a request whose Authorization header is not one
// bearer token.

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using PELVAVIODocumentManagementSystem_Backend;

namespace StandIns;

/// <summary>
/// A ticket of the ticketing service: its encoded id, its number and what it returns.
/// </summary>
public record StandInTicket(string Id, int Number, DateTime? DueDate, string Content);

public sealed class StandInServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    private StandInServer(WebApplication app, string baseUrl)
    {
        _app = app;
        BaseUrl = baseUrl;
    }

    /// <summary>
    /// The server's address, ending in a slash, such as http://127.0.0.1:41234/.
    /// </summary>
    public string BaseUrl { get; }

    public static async Task<StandInServer> StartAsync(DiskDocumentService documents, IEnumerable<StandInTicket> tickets)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        var known = tickets.ToList();

        app.Use(async (context, next) =>
        {
            if (!Regex.IsMatch(context.Request.Headers.Authorization.ToString(), @"^Bearer [^ ]+$"))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next(context);
        });

        app.MapGet("/dms_api/api/DocumentManagement/previewFile/{id:int}", (int id) =>
            documents.ReadFile(id) is { } bytes ? Results.File(bytes, "application/octet-stream") : Results.NotFound());
        app.MapGet("/api/tickets/decoded/{decodedId:int}", (int decodedId) => Answer(known.FirstOrDefault(t => t.Number == decodedId)));
        app.MapGet("/api/tickets/{id}", (string id) => Answer(known.FirstOrDefault(t => t.Id == id)));

        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new StandInServer(app, address.TrimEnd('/') + "/");
    }

    private static IResult Answer(StandInTicket? ticket) =>
        ticket == null ? Results.NotFound() : Results.Json(new { id = ticket.Id, dueDate = ticket.DueDate, content = ticket.Content });

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
