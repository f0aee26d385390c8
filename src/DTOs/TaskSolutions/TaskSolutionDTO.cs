/*
 * Describes a submitted task solution, which may carry text, a number, a signature reference or
 * attachments, together with request records for uploading files, a number or a text value.
 */
namespace DordeTro.DTOs.TaskSolutions;

using Microsoft.AspNetCore.Http;
using DordeTro.DTOs.Tasks;

public class TaskSolutionDTO
{
    public int Id { get; set; }
    public int SolutionTypeId { get; set; }
    public string? StringValue { get; set; }
    public double? NumberValue { get; set; }
    public int? SignatureId { get; set; }
    public List<AttachmentDTO>? Attachments { get; set; }
}
public record FileSolutionDTO(List<IFormFile> Files);
public record NumberSolutionDTO(double NumberValue);
public record StringSolutionDTO(string StringValue);
