// Stand-in for the product's sign-in library (PELVAVIOAuthService, PELVAVIOAuthenticatorDB), which
// can't be had here: only the types and members this library calls, written from their callers.

namespace PELVAVIOAuthService.Results
{
    public enum ErrorType
    {
        Failure,
        NotFound,
        Problem
    }

    /// <summary>
    /// A failure's code and description; Error.None stands for no failure.
    /// </summary>
    public sealed record Error(string Code, string Description, ErrorType Type)
    {
        public static readonly Error None = new(string.Empty, string.Empty, ErrorType.Failure);

        public static Error NotFound(string code, string description) => new(code, description, ErrorType.NotFound);

        public static Error Problem(string code, string description) => new(code, description, ErrorType.Problem);
    }

    /// <summary>
    /// Success, or failure with its Error.
    /// </summary>
    public class Result
    {
        protected Result(bool isSuccess, Error error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        /// <summary>
        /// Success for a 2xx status code, a failure for any other.
        /// </summary>
        public Result(int statusCode)
            : this(statusCode is >= 200 and < 300, statusCode is >= 200 and < 300
                ? Error.None
                : Error.Problem($"Status.{statusCode}", $"The request ended with status {statusCode}"))
        {
        }

        public bool IsSuccess { get; }
        public bool IsFailure => !IsSuccess;
        public Error Error { get; }

        public static Result Success() => new(true, Error.None);
        public static Result<T> Success<T>(T value) => Result<T>.Success(value);
        public static Result Failure(Error error) => new(false, error);
        public static Result<T> Failure<T>(Error error) => Result<T>.Failure(error);

        public static implicit operator Result(Error error) => Failure(error);
    }

    /// <summary>
    /// A Result that carries a value when it succeeds.
    /// </summary>
    public class Result<T> : Result
    {
        private Result(bool isSuccess, T? value, Error error) : base(isSuccess, error)
        {
            Value = value;
        }

        public T? Value { get; }

        public static Result<T> Success(T value) => new(true, value, Error.None);
        public static new Result<T> Failure(Error error) => new(false, default, error);

        public static implicit operator Result<T>(T value) => Success(value);
        public static implicit operator Result<T>(Error error) => Failure(error);
    }
}

namespace PELVAVIOAuthService.Errors
{
    using PELVAVIOAuthService.Results;

    public static class UserErrors
    {
        public static Error NotFound(int userId) => Error.NotFound(
            code: "User.NotFound",
            description: $"The user with the Id = '{userId}' was not found");
    }
}

namespace PELVAVIOAuthService.Configurations
{
    /// <summary>
    /// The "AppSettings" section of the configuration.
    /// </summary>
    public class AppSettings
    {
        public string PELVAVIOAssetManagementApiUrl { get; set; } = string.Empty;
    }
}

namespace PELVAVIOAuthService.DTOs.Common.Permissions
{
    public class RoleDTO
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int UnitId { get; set; }
    }

    public class PermissionDTO
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool Active { get; set; }
    }

    public class RolePermissionsDTO
    {
        public RoleDTO? Role { get; set; }
        public List<PermissionDTO>? Permissions { get; set; }
    }

    public class RolePermissionsSimplifiedDTO
    {
        public string RoleName { get; set; } = string.Empty;
        public List<string> Permissions { get; set; } = [];
    }

    public class UserRoleDTO
    {
        public int UserId { get; set; }
        public int RoleId { get; set; }
    }

    public class UserApplicationRole
    {
        public int UserId { get; set; }
        public string? UserName { get; set; }
        public string? UserEmail { get; set; }
        public int? UnitId { get; set; }
        public RolePermissionsDTO? RolePermissions { get; set; }
    }
}

namespace PELVAVIOAuthenticatorDB.Models.User
{
    /// <summary>
    /// The signed-in user; the roles page takes it without reading any member.
    /// </summary>
    public class UserDTO
    {
    }
}
