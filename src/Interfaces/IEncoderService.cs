/*
 * Converts an encoded string id back to an integer, with an optional partially flag.
 */
namespace DordeTro.Interfaces;

public interface IEncoderService
{
    int Decode(string id, bool partially = false);
}
