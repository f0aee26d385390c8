/*
 * Lists request states; New is its only value and equals 0.
 */
namespace DordeTro.Types;

public enum RequestStatus
{
    New
}
