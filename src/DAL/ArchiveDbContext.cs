/*
 * EF Core context for the archive on PostgreSQL. It exposes files, tags and per-user storage
 * quotas. The file-tag link rows join the model through ArcFile's navigation and are reached with
 * Set<ArcFileTage>().
 */
using DAL.Archive.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace DAL.Archive;

public class ArchiveDbContext(DbContextOptions<ArchiveDbContext> options) : DbContext(options)
{
    public DbSet<ArcFile> ArcFiles => Set<ArcFile>();
    public DbSet<ArcTage> ArcTages => Set<ArcTage>();
    public DbSet<ArcUserMaxStorage> ArcUserMaxStorages => Set<ArcUserMaxStorage>();

    /// <summary>
    /// Every DateTime column is stored without a time zone, so values keep their wall-clock time.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder builder)
        => builder.Properties<DateTime>().HaveColumnType("timestamp without time zone");

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The creation audit is written once, on insert: an edit keeps it.
        foreach (var property in builder.Model.GetEntityTypes().SelectMany(p => p.GetProperties()).Where(p => p.Name.StartsWith("Creat")))
            property.SetAfterSaveBehavior(PropertySaveBehavior.Ignore);
    }
}
