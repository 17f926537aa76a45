/*
 * Holds a tag search request: a quick-search flag, its text, and the page wanted.
 */
using SST.ExtensionMethods.Paging;

namespace DAL.Archive.Models;

public class ArchiveCommonSearchDto
{
    public bool IsQuickSearch { get; set; }
    public string? SrchQuickSearch { get; set; }
    public PagingRequest PagingRequest { get; set; } = new();
}
