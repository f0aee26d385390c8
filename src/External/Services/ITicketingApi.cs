/*
 * A Refit client that fetches a ticket by an encoded string id or a decoded integer id. Because it
 * returns ApiResponse, callers inspect failed statuses rather than catch exceptions.
 */
namespace DordeTro.External.Services;

using Refit;
using System.Threading.Tasks;
using DordeTro.External.DTOs;

public interface ITicketingApi
{
    [Get("/api/tickets/{id}")]
    Task<ApiResponse<TicketDto>> GetTicketWithEncodedIdAsync(string id);
    [Get("/api/tickets/decoded/{decodedId}")]
    Task<ApiResponse<TicketDto>> GetTicketWithDecodedIdAsync(int decodedId);
}
