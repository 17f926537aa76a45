/*
 * Transfer shapes for files and tags. The file DTO mirrors the entity. The tag input carries an
 * audit. A tag also has list, grid, output and add-edit views, the grid and add-edit ones
 * inheriting fields.
 */
using SharedKernel.Global.Dto;

namespace Models.Archive;

public class ArcFileDto
{
    /// <summary>
    /// Nullable. The tests leave it null for files not yet saved, and GetById of an unknown code
    /// returns a DTO with it null.
    /// </summary>
    public int? FileCode { get; set; }
    public int? FolderCode { get; set; }
    public string FileName { get; set; } = "";
    public int FileSize { get; set; }
    public int FileSerial { get; set; }
    public int UserCode { get; set; }
    public DateTime? FileDate { get; set; }
    public DateTime? CreationDate { get; set; }
    public string? CreationDateHijri { get; set; }
    public DateTime? ModificationDate { get; set; }
    public string? ModificationDateHijri { get; set; }
}

public class ArcTageDto
{
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    /// <summary>
    /// Starts as a new object, so callers can fill it with a nested initializer such as Audit = {
    /// CreatedBy = 1 } without a null check.
    /// </summary>
    public AuditDto Audit { get; set; } = new();
}

public class ArcTageListDto
{
    public int TageCode { get; set; }
    public string Name { get; set; } = "";
}

public class ArcTageGridDto : ArcTageListDto
{
    public string? Description { get; set; }
}

public class ArcTageOutDto
{
    /// <summary>
    /// Null for a tag not yet saved, or when GetById finds no tag.
    /// </summary>
    public int? TageCode { get; set; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
}

public class ArcTageAddEditDto : ArcTageOutDto;
