/*
 * Runs the archive once from start to finish. It recreates a local PostgreSQL database and gives
 * user 1 a storage quota. It writes two text files into that user's temp folder, saves them into
 * folder 10 with one new tag through the file service, and prints the stored files, the tags and
 * the files that end up in the archive folder.
 */
using AutoMapper;
using BLL.Archive;
using BLL.Archive.AppServices;
using DAL.Archive;
using DAL.Archive.Entities;
using Microsoft.EntityFrameworkCore;
using Models.Archive;
using SharedKernel.BLL;

var options = new DbContextOptionsBuilder<ArchiveDbContext>()
    .UseNpgsql("Host=localhost;Username=postgres;Password=postgres;Database=archive_example").Options;
using var db = new ArchiveDbContext(options);
// Dropping and recreating the database makes every run start empty, so file codes, serials and tag
// codes begin again at 1.
db.Database.EnsureDeleted();
db.Database.EnsureCreated();

var root = Path.Combine(Path.GetTempPath(), "archive_example");
ApplicationContext.AppConfiguration = new() { BranchFolder = root, TempArchiveFolder = "temp" };

const int userCode = 1, folderCode = 10;
db.ArcUserMaxStorages.Add(new ArcUserMaxStorage { UserCode = userCode, MaxStorage = 100 });
db.SaveChanges();

// The user code is padded to seven digits (1 becomes 0000001) to name the user's folder inside the
// temp folder configured above.
var tempFolder = Directory.CreateDirectory(Path.Combine(root, "temp", userCode.ToString("0000000"))).FullName;
File.WriteAllText(Path.Combine(tempFolder, "contract.txt"), "The signed contract.");
File.WriteAllText(Path.Combine(tempFolder, "invoice.txt"), "The invoice for March.");

var mapper = new MapperConfiguration(p => p.AddProfile<ArchiveProfile>()).CreateMapper();
var unitOfWork = new UnitOfWork(db);
var files = new ArcFileAppService(unitOfWork, mapper);
var tages = new ArcTageAppService(unitOfWork, mapper);

// FileSize is left at 0 here. The file tests expect the stored size to be the byte count of the
// file taken from the temp folder.
files.Save(
    [new ArcFileDto { FolderCode = folderCode, FileName = "contract.txt", UserCode = userCode },
     new ArcFileDto { FolderCode = folderCode, FileName = "invoice.txt", UserCode = userCode }],
    [new ArcTageDto { Name = "Finance", Description = "Money matters" }],
    userCode);

foreach (var file in files.GetByFolderCode(folderCode))
    Console.WriteLine($"file {file.FileName}, {file.FileSize} bytes, serial {file.FileSerial}");
foreach (var tage in tages.GetAll())
    Console.WriteLine($"tag {tage.TageCode}: {tage.Name}");
// Archived files land under root, then the padded user code, then the folder code, here
// root/0000001/10.
Console.WriteLine($"on disk: {string.Join(", ", Directory.GetFiles(Path.Combine(root, userCode.ToString("0000000"), folderCode.ToString())).Select(Path.GetFileName))}");
