/*
 * Tests the file service against the database and the disk. They cover storage figures, saving new
 * files out of the temp folder, renaming and moving saved files, lookups, removal, and every
 * refusal rule. Uploads go under Root/temp/0000001, and archived files are read from
 * Root/0000001/folder, where 0000001 is user 1 padded to seven digits.
 */
using Microsoft.EntityFrameworkCore;
using Models.Archive;
using Models.Archive.Resource;

public class FileTests : ArchiveTest
{
    string UserPath(params string[] parts) => Path.Combine([Root, "0000001", .. parts]);

    /// <summary>
    /// Writes the upload into the temp folder but declares a size of 0. A test can then show that
    /// the stored size comes from the file on disk.
    /// </summary>
    ArcFileDto Upload(string name, string text)
    {
        var path = Path.Combine(Root, "temp", "0000001", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return NewFile(name, 0);
    }

    [Fact]
    public void Storage_gives_the_maximum_and_the_used_size_in_megabytes()
    {
        // User 1 has no quota row yet and gets 0, not an error.
        Assert.Equal(0, Files.GetMaxStorageForUser(1));
        SetStorage(1, 5);
        // No temp files exist here, and the declared sizes are used as given.
        Files.Save([NewFile("a", 524288), NewFile("b", 262144)], null, 1);
        Assert.Equal(5, Files.GetMaxStorageForUser(1));
        // 524288 + 262144 = 786432 bytes, and 786432 / 1048576 = 0.75 megabytes.
        Assert.Equal(0.75m, Files.GetFileSizeForEachUser(1));
    }

    [Fact]
    public void Save_new_files_moves_them_from_temp_with_serials_dates_and_tags()
    {
        SetStorage(1, 1);
        Files.Save([Upload("a.txt", "12345"), Upload("b.txt", "123")], [NewTag("Tag")], 1);

        Assert.Equal("12345", File.ReadAllText(UserPath("10", "a.txt")));
        Assert.False(File.Exists(Path.Combine(Root, "temp", "0000001", "a.txt")));
        using var db = NewContext();
        var files = db.ArcFiles.Include(p => p.ArcFileTages).OrderBy(p => p.FileCode).ToList();
        // Sizes are the text lengths, 5 and 3, and serials follow list order.
        Assert.Equal([("a.txt", 5, 1), ("b.txt", 3, 2)], files.Select(p => (p.FileName, p.FileSize, p.FileSerial)));
        Assert.All(files, p => Assert.Equal(DateTime.Today, p.FileDate));
        // Either the Gregorian or the Hijri creation value must be set.
        Assert.All(files, p => Assert.NotNull(p.CreationDate ?? (object?)p.CreationDateHijri));
        // Both files link to the one tag saved in the same call.
        Assert.All(files, p => Assert.Equal(1, p.ArcFileTages.Single().TageCode));
        Assert.Equal(1, db.ArcTages.Single().CreatedBy);
    }

    [Fact]
    public void Save_existing_file_renames_and_moves_it_and_keeps_its_row()
    {
        SetStorage(1, 1);
        Files.Save([Upload("a.txt", "12345")], [NewTag("Old")], 1);
        var file = Files.GetById(1);
        file.FileName = "b.txt";
        // The rename also adds the new tag 2, and the old link to tag 1 stays (checked at the
        // end).
        Files.Save([file], [NewTag("New")], 1);
        Assert.True(File.Exists(UserPath("10", "b.txt")));
        file = Files.GetById(1);
        file.FolderCode = 20;
        // A saved file moves to folder 20 while a new file in the same call goes to folder 10.
        // Null tags leave existing links alone.
        Files.Save([file, Upload("c.txt", "1")], null, 1);
        Assert.True(File.Exists(UserPath("20", "b.txt")));
        Assert.True(File.Exists(UserPath("10", "c.txt")));
        file = Files.GetById(1);
        file.FileName = "c.txt";
        var copy = NewFile("d");
        copy.FileSerial = 1;
        // The copy reuses serial 1, so the whole call is refused and the rename to c.txt never
        // happens.
        AssertRefused(ArchiveCommonRes.FileSerialAlreadyExist, () => Files.Save([file, copy], null, 1));
        // The refusal leaves the file where the previous save put it.
        Assert.True(File.Exists(UserPath("20", "b.txt")));

        using var db = NewContext();
        var row = db.ArcFiles.Include(p => p.ArcFileTages).First(p => p.FileCode == 1);
        // Size 5 and serial 1 survive every edit.
        Assert.Equal(("b.txt", 20, 5, 1, 1), (row.FileName, row.FolderCode, row.FileSize, row.FileSerial, row.UserCode));
        // The one-millisecond tolerance allows for the database storing time more coarsely than
        // DateTime.
        Assert.Equal(file.CreationDate!.Value, row.CreationDate!.Value, TimeSpan.FromMilliseconds(1));
        Assert.NotNull(row.ModificationDate ?? (object?)row.ModificationDateHijri);
        // Links from both saves accumulate.
        Assert.Equal([1, 2], row.ArcFileTages.Select(p => p.TageCode).Order());
    }

    [Fact]
    public void GetByFolderCode_and_GetById_give_files_or_empty_results()
    {
        SetStorage(1, 1);
        Files.Save([NewFile("a.txt")], null, 1);
        Assert.Equal("a.txt", Files.GetByFolderCode(10).Single().FileName);
        Assert.Empty(Files.GetByFolderCode(20));
        Assert.Equal("a.txt", Files.GetById(1).FileName);
        // An unknown code yields an empty DTO, not null.
        Assert.Null(Files.GetById(99).FileCode);
    }

    [Fact]
    public void Remove_deletes_the_row_its_tag_links_and_the_archived_file()
    {
        SetStorage(1, 1);
        Files.Save([Upload("a.txt", "x")], [NewTag("Tag")], 1);
        Files.Remove(1);

        // Remove deletes the archived copy on disk as well as the rows.
        Assert.False(File.Exists(UserPath("10", "a.txt")));
        using var db = NewContext();
        Assert.Empty(db.ArcFiles);
        Assert.Empty(db.Set<DAL.Archive.Entities.ArcFileTage>());
    }

    [Fact]
    public void Save_refuses_what_breaks_a_rule_and_saves_nothing()
    {
        SetStorage(1, 1);
        // 600000 bytes fits in the 1-megabyte quota (1048576 bytes).
        Files.Save([NewFile("a.txt", 600000)], [NewTag("Old")], 1);

        // 26214401 = 25 × 1048576 + 1, one byte over the limit.
        AssertRefused(ArchiveCommonRes.MsgInvalidFileSize, () => Files.Save([NewFile("b", 26214401)], [NewTag("T")], 1));
        // "OLD" clashes with the saved "Old" because names are compared ignoring case.
        AssertRefused(ArchiveCommonRes.OneOfNameUsedBeforeValidation, () => Files.Save([NewFile("b")], [NewTag("T"), NewTag("OLD")], 1));
        AssertRefused(ArchiveCommonRes.FileNameAlreadyExist, () => Files.Save([NewFile("a.txt")], [NewTag("T")], 1));
        var stranger = NewFile("b");
        stranger.UserCode = 2;
        // User 2 has no quota row.
        AssertRefused(ArchiveCommonRes.UserHaveNotAnyStorageSize, () => Files.Save([stranger], [NewTag("T")], 1));
        // 600000 + 600000 = 1200000 bytes, over 1048576.
        AssertRefused(ArchiveCommonRes.UserReachedMaxStorageSize, () => Files.Save([NewFile("b", 600000)], [NewTag("T")], 1));
        var copy = NewFile("b");
        copy.FileSerial = 1;
        AssertRefused(ArchiveCommonRes.FileSerialAlreadyExist, () => Files.Save([copy], [NewTag("T")], 1));
        // A name with path segments is refused.
        AssertRefused(ArchiveCommonRes.InvalidFileName, () => Files.Save([NewFile("../b")], null, 1));
        AssertRefused(ArchiveCommonRes.NotExistdata, () => Files.Remove(99));
        // Re-saving the existing file unchanged is accepted, so its own name and serial do not
        // count as duplicates.
        Files.Save([Files.GetById(1)], null, 1);

        using var db = NewContext();
        Assert.Equal(1, db.ArcFiles.Count());
        // The counts show that every refused call also dropped the tag "T" it carried.
        Assert.Equal(1, db.ArcTages.Count());
    }
}
