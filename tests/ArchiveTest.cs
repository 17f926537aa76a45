/*
 * Base fixture for the archive tests. xUnit builds a new instance for every test, so each test
 * gets its own temp folder, a freshly dropped and recreated archive_test database, and both
 * services wired as the example wires them. Dispose releases the context and deletes the folder.
 */
using AutoMapper;
using BLL.Archive;
using BLL.Archive.AppServices;
using DAL.Archive;
using DAL.Archive.Entities;
using Microsoft.EntityFrameworkCore;
using Models.Archive;
using SharedKernel.BLL;
using SST.Exceptions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets a new database and a folder of its own, wired as the example wires them.
public abstract class ArchiveTest : IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Field initializers run before the constructor body, so the context already exists when the
    /// constructor recreates the database.
    /// </summary>
    protected readonly ArchiveDbContext Db = NewContext();
    protected readonly ArcFileAppService Files;
    protected readonly ArcTageAppService Tages;

    protected ArchiveTest()
    {
        // Every test uses the one archive_test database, which is why the assembly attribute
        // disables parallel runs.
        Db.Database.EnsureDeleted();
        Db.Database.EnsureCreated();
        var mapper = new MapperConfiguration(p => p.AddProfile<ArchiveProfile>()).CreateMapper();
        var unitOfWork = new UnitOfWork(Db);
        Files = new(unitOfWork, mapper);
        Tages = new(unitOfWork, mapper);
        // Reset per test because Root differs for every instance.
        ApplicationContext.AppConfiguration = new() { BranchFolder = Root, TempArchiveFolder = "temp" };
    }

    /// <summary>
    /// Tests read results back through a new context, so rows come from the database and not from
    /// entities Db still tracks.
    /// </summary>
    protected static ArchiveDbContext NewContext() => new(new DbContextOptionsBuilder<ArchiveDbContext>()
        .UseNpgsql("Host=localhost;Username=postgres;Password=postgres;Database=archive_test").Options);

    protected void SetStorage(int userCode, decimal maxStorage)
    {
        Db.ArcUserMaxStorages.Add(new ArcUserMaxStorage { UserCode = userCode, MaxStorage = maxStorage });
        Db.SaveChanges();
    }

    /// <summary>
    /// Folder 10, user 1, no file code, and a default size of 100 bytes.
    /// </summary>
    protected static ArcFileDto NewFile(string name, int size = 100) => new() { FolderCode = 10, FileName = name, FileSize = size, UserCode = 1 };

    protected static ArcTageDto NewTag(string name) => new() { Name = name, Audit = { CreatedBy = 1 } };

    /// <summary>
    /// xUnit's Assert.Throws demands exactly CustomException; a derived type fails the assertion.
    /// </summary>
    protected static void AssertRefused(string message, Action action)
        => Assert.Equal(message, Assert.Throws<CustomException>(action).Message);

    public void Dispose()
    {
        Db.Dispose();
        // Recursive, so archived and temp files go with the folder.
        Directory.Delete(Root, true);
    }
}
