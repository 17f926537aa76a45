/*
 * Groups the file and tag repositories over one shared context, so changes staged through either
 * are written together by the single SaveChanges in Commit.
 */
using SharedKernel.Global.Helper;

namespace DAL.Archive;

public interface IUnitOfWork
{
    ArcFileRepository FileRepo { get; }
    ArcTageRepository ArcTageRepository { get; }
    LogData LogData { get; set; }
    int Commit();
}

public class UnitOfWork(ArchiveDbContext context) : IUnitOfWork
{
    public ArcFileRepository FileRepo { get; } = new(context);
    public ArcTageRepository ArcTageRepository { get; } = new(context);
    public LogData LogData { get; set; } = new();

    public int Commit() => context.SaveChanges();
}
