/*
 * Wraps an optional list of items together with a separate total count.
 */
namespace DordeTro.DTOs.Common;

using System.Collections.Generic;

public class PELVAVIODataSource<T>
{
    public List<T>? Data { get; set; }
    public int TotalCount { get; set; }
}
