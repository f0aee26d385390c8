/*
 * Optional detail text for the attachment with the given id.
 */
using Microsoft.AspNetCore.Http;

namespace DordeTro.DTOs.Tasks
{
    public class AttachmentDetailsDTO
    {
        public int? AttachmentId { get; set; }
        public string? Details { get; set; }
    }
}
