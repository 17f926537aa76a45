/*
 * EF Core entities for archived files, tags, the file-tag link table and each user's storage
 * ceiling.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace DAL.Archive.Entities;

public class ArcFile
{
    /// <summary>
    /// As an int key this is database-generated by convention. The tests expect the first file
    /// saved in a fresh database to get code 1.
    /// </summary>
    [Key]
    public int FileCode { get; set; }
    public int? FolderCode { get; set; }
    public string FileName { get; set; } = "";
    /// <summary>
    /// Bytes. The tests expect 5 for a file holding "12345".
    /// </summary>
    public int FileSize { get; set; }
    /// <summary>
    /// The tests expect serials 1 and 2 in save order and refuse a serial already in use.
    /// </summary>
    public int FileSerial { get; set; }
    public int UserCode { get; set; }
    public DateTime? FileDate { get; set; }
    public DateTime? CreationDate { get; set; }
    public string? CreationDateHijri { get; set; }
    public DateTime? ModificationDate { get; set; }
    public string? ModificationDateHijri { get; set; }
    public List<ArcFileTage> ArcFileTages { get; set; } = [];
}

/// <summary>
/// The composite key allows one link per file and tag pair. Both foreign keys are required, so by
/// EF convention deleting a file or a tag cascades to its links.
/// </summary>
[PrimaryKey(nameof(FileCode), nameof(TageCode))]
public class ArcFileTage
{
    public int FileCode { get; set; }
    public int TageCode { get; set; }
    public ArcTage? ArcTage { get; set; }
}

public class ArcTage
{
    [Key]
    public int TageCode { get; set; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? CreationDate { get; set; }
}

public class ArcUserMaxStorage
{
    /// <summary>
    /// Not generated: the caller supplies the user code.
    /// </summary>
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
    public int UserCode { get; set; }
    /// <summary>
    /// Megabytes, going by the tests: with 1, a file of 600000 bytes fits but a second one does not
    /// (1200000 &gt; 1048576).
    /// </summary>
    public decimal MaxStorage { get; set; }
}
