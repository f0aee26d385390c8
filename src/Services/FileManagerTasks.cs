/*
 * Stores uploaded form files in a per-unit "Tasks" document category and folder, creating either
 * one when it is missing. UploadFile buffers the file into bytes and wraps it as a single-item
 * list. The upload then resolves the category before the folder, because creating the folder needs
 * the category id. Folder lookups and download URLs are passed straight through to the document
 * service.
 */
using Microsoft.AspNetCore.Http;
using PELVAVIODocumentManagementSystem_Backend.Interfaces;
using PELVAVIODocumentManagementSystem_Backend.Models;
using PELVAVIODocumentManagementSystem_Backend.Models.DocumentManageement;
using DordeTro.Interfaces;

namespace DordeTro.Services;

public class FileManagerTasks : IFileManagerTasks
{
    private readonly IDocumentManagementServices _documentManagementServices;
    private readonly ICategoriesService _documentManagementCategoryService;
    private const string CATEGORY_NAME = "Tasks";

    public FileManagerTasks(IDocumentManagementServices documentManagementServices,
        ICategoriesService documentManagementCategoryService)
    {
        _documentManagementServices = documentManagementServices;
        _documentManagementCategoryService = documentManagementCategoryService;
    }

    /// <summary>
    /// A null lookup gives 0. If no entry is named exactly "Tasks", the category is created and its
    /// new id returned. Null entries in Data are skipped by the ?. checks.
    /// </summary>
    private async Task<int> GetTasksCategoryId(int unitId)
    {
        var result = await _documentManagementCategoryService.GetConfigCategoryByName(unitId, CATEGORY_NAME);
        if (result == null)
        {
            return 0;
        }

        if (!result.Data.Any(x => x?.Name == CATEGORY_NAME))
        {
            //Library does not exit. We need to create it...
            var libraryId = await _documentManagementCategoryService.AddCategory(new CategoryDTO { Name = CATEGORY_NAME, UnitId = unitId.ToString()}, unitId);
            return libraryId;
        }

        var category = result.Data.FirstOrDefault(x => x?.Name == CATEGORY_NAME);

        return category?.Id ?? 0;
    }

    /// <summary>
    /// Mirrors the category lookup for the root folder named "Tasks"; a new folder is created under
    /// the given category id.
    /// </summary>
    private async Task<int> GetTasksFolder(int unitId, int categoryId)
    {
        var result = await _documentManagementServices.GetFoldersByNameFromRoot(unitId, CATEGORY_NAME);
        if (result == null)
        {
            return 0;
        }

        if (!result.Any(x => x?.Name == CATEGORY_NAME))
        {
            //Folder does not exit. We need to create it...
            var folderId = await _documentManagementServices.AddFolder(null, CATEGORY_NAME, unitId, categoryId);
            return folderId.Id;
        }

        var folder = result.FirstOrDefault(x => x?.Name == CATEGORY_NAME);

        return folder?.Id ?? 0;
    }

    public async Task<FilesFolderListDTO?> GetFolderById(int? unitId, int? userId, int fileId)
    {
        var ret = await _documentManagementServices.GetFolderById(fileId, withChildren: true);
        return ret;
    }

    private async Task<(int? id, int? versionId)> UploadFilesToAzure(List<FormFileLikeDTO> files, int unitId, int userId)
    {

        var categoryId = await GetTasksCategoryId(unitId);
        // The folder step needs categoryId, so these two calls must stay in this order.
        var tasksFolderId = await GetTasksFolder(unitId, categoryId);

        var file = await _documentManagementServices.UploadFilesToAzure(tasksFolderId, userId, files, categoryId);

        return file;
    }


    /// <summary>
    /// The whole upload is held in memory as one array.
    /// </summary>
    public async Task<byte[]> ConvertFormFileToArray(IFormFile file)
    {
        using (var ms = new MemoryStream())
        {
            await file.CopyToAsync(ms);
            return ms.ToArray();
        }
    }

    public async Task<string> GetFileUrl(int fileId)
    {
        var url = await _documentManagementServices.GetFileDownloadUrl(fileId);
        return url;
    }

    public async Task<(int? id, int? versionId)> UploadFile(IFormFile image,int unitId, int userId)
    {
        List<FormFileLikeDTO> files = [];
        // Length is taken from the copied bytes, so it matches FileBytes exactly.
        var bytesArray = await ConvertFormFileToArray(image);
        files.Add(new FormFileLikeDTO
        {
            FileName = image.FileName,
            Name = image.Name,
            FileBytes = bytesArray,
            Length = bytesArray.Length,
            ContentType = image.ContentType
        });

        var uploadedFile = await UploadFilesToAzure(files, unitId, userId);
        return uploadedFile;
    }
}
