namespace DordeTro.Interfaces;

using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using PELVAVIODocumentManagementSystem_Backend.Models;

public interface IFileManagerTasks
{
    /// <summary>
    /// unitId and userId are nullable, so a lookup may run with either one absent.
    /// </summary>
    Task<FilesFolderListDTO> GetFolderById(int? unitId, int? userId, int fileId);

    Task<byte[]> ConvertFormFileToArray(IFormFile file);
    Task<string> GetFileUrl(int fileId);
    /// <summary>
    /// Returns the stored file's id and version id; both are nullable, so callers must check each
    /// one.
    /// </summary>
    Task<(int? id, int? versionId)> UploadFile(IFormFile image, int unitId, int userId);
}
