/*
 * Turns a letter-coded id into an integer. It reads every second character from index 1 as a digit
 * offset from 'B'. The first character shortens how many characters are read.
 */
using DordeTro.Interfaces;

namespace DordeTro.Services;

public class EncoderService : IEncoderService
{
    public int Decode(string id, bool partially = false)
    {
        id = id.ToUpper();
        string decodedNumber = "";

        var len = id.Length - ((id[0] - 'B') * 2);
        if (partially) len = id.Length;

            for(var i = 1; i< len ; i += 2)
        {
            decodedNumber = decodedNumber + (id[i] - 'B');
        }
        return Convert.ToInt32(decodedNumber);
    }
}
