using DAL.Archive.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace DAL.Archive;

public class Repository<T>(ArchiveDbContext context) where T : class
{
    protected readonly ArchiveDbContext Context = context;

    public T? GetById(int id) => Context.Set<T>().Find(id);
    public IQueryable<T> GetAllQueryable() => Context.Set<T>();
    public void Add(T entity) => Context.Add(entity);
    public void AddRange(IEnumerable<T> entities) => Context.AddRange(entities);
    public void Remove(int id) => Remove(GetById(id)!);
    public void Remove(T entity) => Context.Remove(entity);

    public void Edit(T entity)
        => Edit((int)Context.Model.FindEntityType(typeof(T))!.FindPrimaryKey()!.Properties[0].PropertyInfo!.GetValue(entity)!, entity);

    // Copies the edited values onto the tracked row, so that a row already loaded in this unit of work can be edited;
    // the key and the creation audit stay as they are.
    public virtual void Edit(int id, T entity)
    {
        var entry = Context.Entry(GetById(id)!);
        foreach (var property in entry.Properties.Where(p => p.Metadata.GetAfterSaveBehavior() == PropertySaveBehavior.Save))
            property.CurrentValue = property.Metadata.PropertyInfo!.GetValue(entity);
    }
}

public class ArcTageRepository(ArchiveDbContext context) : Repository<ArcTage>(context);

public class ArcFileRepository(ArchiveDbContext context) : Repository<ArcFile>(context)
{
    const decimal bytesInMegabyte = 1048576;

    public override void Edit(int id, ArcFile entity)
    {
        base.Edit(id, entity);
        GetById(id)!.ArcFileTages.AddRange(entity.ArcFileTages);
    }

    public decimal GetMaxStorageForUser(int userCode)
        => Context.ArcUserMaxStorages.Where(p => p.UserCode == userCode).Select(p => p.MaxStorage).FirstOrDefault();

    public decimal GetFileSizeForEachUser(int userCode) => GetUsedBytes(userCode, 0) / bytesInMegabyte;

    public List<ArcFile> GetByFolderCode(int folderCode) => Context.ArcFiles.Where(p => p.FolderCode == folderCode).ToList();

    public int GetNextFileSerial() => (Context.ArcFiles.Max(p => (int?)p.FileSerial) ?? 0) + 1;

    // 1 when the file may be saved; -1 its name is used in its folder, -2 its owner has no storage size,
    // -3 its owner's files with it pass the maximum storage, -4 its serial is used.
    public int ValidateModel(ArcFile entity)
    {
        var others = Context.ArcFiles.Where(p => p.FileCode != entity.FileCode);
        if (others.Any(p => p.FolderCode == entity.FolderCode && p.FileName.ToLower() == entity.FileName.ToLower())) return -1;
        var maxStorage = GetMaxStorageForUser(entity.UserCode);
        if (maxStorage <= 0) return -2;
        if (GetUsedBytes(entity.UserCode, entity.FileCode) + entity.FileSize > maxStorage * bytesInMegabyte) return -3;
        if (others.Any(p => p.FileSerial == entity.FileSerial)) return -4;
        return 1;
    }

    decimal GetUsedBytes(int userCode, int exceptFileCode)
        => Context.ArcFiles.Where(p => p.UserCode == userCode && p.FileCode != exceptFileCode).Sum(p => (decimal)p.FileSize);
}
