/*
 * Plain data holder for a ticket's id, optional due date and content.
 */
using System;

namespace DordeTro.External.DTOs
{
    public class TicketDto
    {
        /// <summary>
        /// Starts null despite its non-nullable type until a caller assigns it.
        /// </summary>
        public string id { get; set; } = null!;
        public DateTime? dueDate { get; set; }
        public string content { get; set; } = "";
    }
}
