namespace DordeTro.DTOs.Tasks
{
    /// <summary>
    /// The calling application, handed to the task lists along with the unit.
    /// </summary>
    public class ApplicationInfoDTO
    {
    }
}
