/*
 * Describes one attachment record of a unit: file name, folder and details, who uploaded it and
 * when, optional links to a stored file, a task activity or a task solution, and comment counts.
 */
using DordeTro.DTOs.Common;

namespace DordeTro.DTOs.Tasks
{
    public class AttachmentDTO
    {
        public int Id { get; set; }
        public string? Folder { get; set; }
        public string Filename { get; set; }
        public string? Details { get; set; }
        public int UnitId { get; set; }
        public UtilityDTO UploadedBy { get; set; }
        public DateTime? UploadedDate { get; set; }
        public DateTime? createdDate { get; set; }
        public int? on { get; set; }
        public int? FileId { get; set; }
        public int? LatestCommentsFileId { get; set; }
        public int? CommentsCount { get; set; }
        public int? TaskActivityId { get; set; }
        public int? TaskSolutionId { get; set; }


    }
}
