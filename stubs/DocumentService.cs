// Stand-in for the product's document service (PELVAVIODocumentManagementSystem_Backend), which
// can't be had here: its interfaces and models with only the members this library calls, and one
// implementation that keeps categories, folders, files and blobs in a folder on disk, given by the
// setting "DocumentStore:Root" (a new temporary folder when it is not set).

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PELVAVIODocumentManagementSystem_Backend.Models;
using PELVAVIODocumentManagementSystem_Backend.Models.DocumentManageement;

namespace PELVAVIODocumentManagementSystem_Backend.Models
{
    public class FilesFolderListDTO
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public class DataListDTO<T>
    {
        public List<T> Data { get; set; } = [];
    }
}

namespace PELVAVIODocumentManagementSystem_Backend.Models.DocumentManageement
{
    public class CategoryDTO
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? UnitId { get; set; }
    }

    /// <summary>
    /// An uploaded file already read into memory.
    /// </summary>
    public class FormFileLikeDTO
    {
        public string FileName { get; set; } = string.Empty;
        public string? Name { get; set; }
        public byte[] FileBytes { get; set; } = [];
        public long Length { get; set; }
        public string? ContentType { get; set; }
    }
}

namespace PELVAVIODocumentManagementSystem_Backend.Interfaces
{
    public interface IAzureBlobService
    {
        /// <summary>
        /// Stores the files in the folder "{PATH}-{ID}" of the metadata.
        /// </summary>
        Task UploadFilesToFolder(List<IFormFile> files, Dictionary<string, string> metadata, int unitId);
        Task<byte[]?> DownloadFileFromFolder(string folder, string filename, int unitId);
        Task DeleteFileFromFolder(string folder, string filename, int unitId);
    }

    public interface IDocumentManagementServices
    {
        Task<List<FilesFolderListDTO>?> GetFoldersByNameFromRoot(int unitId, string name);
        Task<FilesFolderListDTO> AddFolder(int? parentId, string name, int unitId, int categoryId);
        Task<FilesFolderListDTO?> GetFolderById(int id, bool withChildren);
        Task<(int? id, int? versionId)> UploadFilesToAzure(int folderId, int userId, List<FormFileLikeDTO> files, int categoryId);
        Task<string> GetFileDownloadUrl(int fileId);
    }

    public interface ICategoriesService
    {
        Task<DataListDTO<CategoryDTO>?> GetConfigCategoryByName(int unitId, string name);
        Task<int> AddCategory(CategoryDTO category, int unitId);
    }
}

namespace PELVAVIODocumentManagementSystem_Backend
{
    using PELVAVIODocumentManagementSystem_Backend.Interfaces;

    /// <summary>
    /// Keeps everything under one root folder: blobs/{unit}/{folder}/{file}, categories/{id}_{unit}_{name},
    /// folders/{id}_{unit}_{category}_{name} and files/{id}/{file}. Ids are numbered from 1 in the
    /// order things are created.
    /// </summary>
    public class DiskDocumentService : IAzureBlobService, IDocumentManagementServices, ICategoriesService
    {
        private readonly string _root;

        public DiskDocumentService(IConfiguration configuration)
        {
            _root = configuration["DocumentStore:Root"] is { Length: > 0 } root
                ? root
                : Path.Combine(Path.GetTempPath(), "dordetro-documents-" + Guid.NewGuid().ToString("N"));
        }

        public string Root => _root;

        private string Dir(params string[] parts)
        {
            var dir = Path.Combine([_root, .. parts]);
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static int NextId(string dir) => Directory.GetFileSystemEntries(dir).Length + 1;

        /// <summary>
        /// Entries of a kind named "{id}_{unit}_...", split into their parts.
        /// </summary>
        private IEnumerable<string[]> Entries(string kind, int parts) =>
            Directory.GetFileSystemEntries(Dir(kind)).Select(e => Path.GetFileName(e).Split('_', parts));

        public async Task UploadFilesToFolder(List<IFormFile> files, Dictionary<string, string> metadata, int unitId)
        {
            var dir = Dir("blobs", unitId.ToString(), $"{metadata["PATH"]}-{metadata["ID"]}");
            foreach (var file in files)
            {
                await using var stream = File.Create(Path.Combine(dir, Path.GetFileName(file.FileName)));
                await file.CopyToAsync(stream);
            }
        }

        public async Task<byte[]?> DownloadFileFromFolder(string folder, string filename, int unitId)
        {
            var path = Path.Combine(Dir("blobs", unitId.ToString(), folder), Path.GetFileName(filename));
            return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
        }

        public Task DeleteFileFromFolder(string folder, string filename, int unitId)
        {
            File.Delete(Path.Combine(Dir("blobs", unitId.ToString(), folder), Path.GetFileName(filename)));
            return Task.CompletedTask;
        }

        public Task<List<FilesFolderListDTO>?> GetFoldersByNameFromRoot(int unitId, string name) =>
            Task.FromResult<List<FilesFolderListDTO>?>(Entries("folders", 4)
                .Where(e => e[1] == unitId.ToString() && e[3] == name)
                .Select(e => new FilesFolderListDTO { Id = int.Parse(e[0]), Name = e[3] })
                .ToList());

        public Task<FilesFolderListDTO> AddFolder(int? parentId, string name, int unitId, int categoryId)
        {
            var id = NextId(Dir("folders"));
            Dir("folders", $"{id}_{unitId}_{categoryId}_{name}");
            return Task.FromResult(new FilesFolderListDTO { Id = id, Name = name });
        }

        public Task<FilesFolderListDTO?> GetFolderById(int id, bool withChildren) =>
            Task.FromResult(Entries("folders", 4)
                .Where(e => e[0] == id.ToString())
                .Select(e => new FilesFolderListDTO { Id = id, Name = e[3] })
                .FirstOrDefault());

        /// <summary>
        /// Stores the first file as a new file id, in the given folder; its version is 1.
        /// </summary>
        public async Task<(int? id, int? versionId)> UploadFilesToAzure(int folderId, int userId, List<FormFileLikeDTO> files, int categoryId)
        {
            var file = files.FirstOrDefault();
            if (file == null) return (null, null);

            var id = NextId(Dir("files"));
            await File.WriteAllBytesAsync(Path.Combine(Dir("files", id.ToString()), Path.GetFileName(file.FileName)), file.FileBytes);
            return (id, 1);
        }

        /// <summary>
        /// The bytes stored under a file id, or null for an unknown id.
        /// </summary>
        public byte[]? ReadFile(int fileId)
        {
            var dir = Path.Combine(_root, "files", fileId.ToString());
            return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllBytes).FirstOrDefault() : null;
        }

        public Task<string> GetFileDownloadUrl(int fileId)
        {
            var dir = Path.Combine(_root, "files", fileId.ToString());
            var path = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault() : null;
            return Task.FromResult(path == null ? string.Empty : new Uri(path).AbsoluteUri);
        }

        public Task<DataListDTO<CategoryDTO>?> GetConfigCategoryByName(int unitId, string name) =>
            Task.FromResult<DataListDTO<CategoryDTO>?>(new DataListDTO<CategoryDTO>
            {
                Data = Entries("categories", 3)
                    .Where(e => e[1] == unitId.ToString() && e[2] == name)
                    .Select(e => new CategoryDTO { Id = int.Parse(e[0]), Name = e[2], UnitId = e[1] })
                    .ToList()
            });

        public Task<int> AddCategory(CategoryDTO category, int unitId)
        {
            var id = NextId(Dir("categories"));
            Dir("categories", $"{id}_{unitId}_{category.Name}");
            return Task.FromResult(id);
        }
    }

    public static class DocumentServiceRegistration
    {
        /// <summary>
        /// Registers one DiskDocumentService for all three document service interfaces.
        /// </summary>
        public static IServiceCollection AddDocumentServiceStandIn(this IServiceCollection services)
        {
            services.AddSingleton<DiskDocumentService>();
            services.AddSingleton<IAzureBlobService>(sp => sp.GetRequiredService<DiskDocumentService>());
            services.AddSingleton<IDocumentManagementServices>(sp => sp.GetRequiredService<DiskDocumentService>());
            services.AddSingleton<ICategoriesService>(sp => sp.GetRequiredService<DiskDocumentService>());
            return services;
        }
    }
}
