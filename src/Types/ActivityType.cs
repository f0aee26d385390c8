namespace DordeTro.Types;

/// <summary>
/// Kinds of logged task activity.
/// </summary>
public enum ActivityType
{
    DepartmentMove
}
