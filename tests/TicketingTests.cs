using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Refit;
using DordeTro.External.DTOs;
using DordeTro.External.Services;
using DordeTro.Interfaces;
using StandIns;

namespace DordeTro.Tests;

public class TicketingTests
{
    private static readonly DateTime Due = new(2030, 5, 17, 9, 30, 0);

    /// <summary>
    /// Replaces the accessor's current context, so the calls that follow see this header; null
    /// leaves the header absent.
    /// </summary>
    private static void SignIn(TestHost host, string? authorization)
    {
        var context = new DefaultHttpContext();
        if (authorization != null) context.Request.Headers.Authorization = authorization;
        host.Services.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
    }

    [Fact]
    public async Task TicketIsFetchedByEncodedIdAndByNumberWithTheCallersToken()
    {
        await using var host = await TestHost.StartAsync(new StandInTicket("CCADBEBF", 123, Due, "Printer jams"));
        SignIn(host, "Bearer caller-token");

        var byId = await host.Run<ITicketingApi, ApiResponse<TicketDto>>(api => api.GetTicketWithEncodedIdAsync("CCADBEBF"));
        var byNumber = await host.Run<ITicketingApi, ApiResponse<TicketDto>>(api => api.GetTicketWithDecodedIdAsync(123));

        // A lookup by encoded id and one by number must return the same ticket.
        foreach (var response in new[] { byId, byNumber })
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("CCADBEBF", response.Content!.id);
            Assert.Equal(Due, response.Content.dueDate);
            Assert.Equal("Printer jams", response.Content.content);
        }
    }

    [Fact]
    public async Task TicketIsRefusedWithoutTheHeaderAndUnknownTicketsAreNotFound()
    {
        await using var host = await TestHost.StartAsync(new StandInTicket("BCBD", 12, null, "Known"));

        SignIn(host, null);
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Run<ITicketingApi, ApiResponse<TicketDto>>(api => api.GetTicketWithEncodedIdAsync("BCBD"))).StatusCode);

        SignIn(host, "Bearer caller-token");
        // The ids here are close to the known ticket but not equal to it, so both lookups must
        // come back NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await host.Run<ITicketingApi, ApiResponse<TicketDto>>(api => api.GetTicketWithEncodedIdAsync("BCBE"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await host.Run<ITicketingApi, ApiResponse<TicketDto>>(api => api.GetTicketWithDecodedIdAsync(13))).StatusCode);
    }

    [Fact]
    public async Task DecodeReadsEncodedIdsAndPartiallyKeepsTheWholeLength()
    {
        await using var host = await TestHost.StartAsync();

        // Decode is synchronous, so Task.FromResult wraps it to fit Run.
        Assert.Equal(12, await host.Run<IEncoderService, int>(e => Task.FromResult(e.Decode("BCBD"))));
        // Lowercase input decodes to the same number as uppercase input.
        Assert.Equal(123, await host.Run<IEncoderService, int>(e => Task.FromResult(e.Decode("ccadbebf"))));
        // With partially set, the same string that fully decodes to 123 must give 1234.
        Assert.Equal(1234, await host.Run<IEncoderService, int>(e => Task.FromResult(e.Decode("CCADBEBF", partially: true))));
    }
}
