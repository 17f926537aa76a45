/*
 * Tests the tag service and the file service's tag helpers against a fresh database. They cover
 * single and batch adds, listing, quick search with paging, lookups, edits, removal, unknown codes
 * and name checks. Because each test recreates the database, tag codes start at 1 in insertion
 * order.
 */
using DAL.Archive.Models;
using Microsoft.EntityFrameworkCore;
using Models.Archive;
using Models.Archive.Resource;

public class TagTests : ArchiveTest
{
    /// <summary>
    /// Each description is "about " plus the name; the lookup test reads it back.
    /// </summary>
    void AddTags(params string[] names) => Tages.AddRange([.. names.Select(p => new ArcTageAddEditDto { Name = p, Description = "about " + p })]);

    [Fact]
    public void Add_AddRange_and_AddRangeTages_save_tags()
    {
        Tages.Add(new ArcTageAddEditDto { Name = "One" });
        AddTags("Two", "Three");
        var date = new DateTime(2026, 1, 2, 3, 4, 5);
        // The value has whole seconds only, so it compares exactly after the database round trip.
        var codes = Files.AddRangeTages([new ArcTageDto { Name = "Four", Audit = { CreatedBy = 7, CreationDate = date } }]);

        using var db = NewContext();
        Assert.Equal(["One", "Two", "Three", "Four"], db.ArcTages.OrderBy(p => p.TageCode).Select(p => p.Name));
        var four = db.ArcTages.Single(p => p.TageCode == codes.Single());
        // The audit passed with the DTO reaches the row through the profile's IncludeMembers map.
        Assert.Equal((7, date), (four.CreatedBy, four.CreationDate));
    }

    [Fact]
    public void GetAll_and_GetArcTageList_give_code_and_name()
    {
        // An empty table gives empty lists, not null.
        Assert.Empty(Tages.GetAll());
        Assert.Empty(Tages.GetArcTageList());
        AddTags("One", "Two");
        // Sorted here because the test does not depend on the service's order.
        Assert.Equal([(1, "One"), (2, "Two")], Tages.GetAll().Select(p => (p.TageCode, p.Name)).Order());
        Assert.Equal([(1, "One"), (2, "Two")], Tages.GetArcTageList().Select(p => (p.TageCode, p.Name)).Order());
    }

    [Fact]
    public void GetAllSearch_filters_by_name_or_description_and_pages()
    {
        AddTags("Invoice", "Contract", "Letter");
        Tages.Edit(new ArcTageAddEditDto { TageCode = 2, Name = "Contract", Description = "Invoices attached" });

        var found = Tages.GetAllSearch(new ArchiveCommonSearchDto { IsQuickSearch = true, SrchQuickSearch = "nvoice" });
        Assert.Equal(["Contract", "Invoice"], found.Items.Select(p => p.Name).Order());
        Assert.Equal(2, found.TotalCount);

        // No quick search, so all 3 tags count. Page 2 of size 2 skips 2 and returns the remaining
        // 1.
        var page = Tages.GetAllSearch(new ArchiveCommonSearchDto { PagingRequest = { PageNumber = 2, PageSize = 2 } });
        Assert.Equal(3, page.TotalCount);
        Assert.Single(page.Items);

        var none = Tages.GetAllSearch(new ArchiveCommonSearchDto { IsQuickSearch = true, SrchQuickSearch = "missing" });
        // No match gives a zero total and no items, not an error.
        Assert.Equal((0, 0), (none.TotalCount, none.Items.Count));
    }

    [Fact]
    public void GetById_gives_the_tag_or_an_empty_one()
    {
        AddTags("One");
        var tag = Tages.GetById(1);
        Assert.Equal((1, "One", "about One"), (tag.TageCode, tag.Name, tag.Description));
        // An unknown code yields an empty DTO with a null code.
        Assert.Null(Tages.GetById(99).TageCode);
    }

    [Fact]
    public void Edit_changes_name_and_description_and_keeps_the_audit()
    {
        Files.AddRangeTages([NewTag("Old")]);
        // The edit runs after a read of the same tag through the shared context, and must still
        // succeed.
        Tages.GetById(1);
        Tages.Edit(new ArcTageAddEditDto { TageCode = 1, Name = "New", Description = "changed" });

        using var db = NewContext();
        var tag = db.ArcTages.Single();
        // CreatedBy stays 1 because the context never updates creation columns after insert.
        Assert.Equal(("New", "changed", 1), (tag.Name, tag.Description, tag.CreatedBy));
        Assert.NotNull(tag.CreationDate);
    }

    [Fact]
    public void Remove_deletes_a_tag_linked_to_files()
    {
        SetStorage(1, 1);
        Files.Save([NewFile("a.txt")], [NewTag("Linked")], 1);
        Tages.Remove(1);

        using var db = NewContext();
        Assert.Empty(db.ArcTages);
        // The file row remains, only its links go.
        Assert.Empty(db.ArcFiles.Include(p => p.ArcFileTages).Single().ArcFileTages);
    }

    [Fact]
    public void Unknown_codes_are_refused()
    {
        AssertRefused(ArchiveCommonRes.NotExistdata, () => Tages.Edit(new ArcTageAddEditDto { TageCode = 99, Name = "X" }));
        AssertRefused(ArchiveCommonRes.NotExistdata, () => Tages.Remove(99));
    }

    [Fact]
    public void GetAllTagsName_gives_every_name_lower_cased()
    {
        AddTags("One", "TWO");
        // Both services return every name lower-cased.
        Assert.Equal(["one", "two"], Tages.GetAllTagsName().Order());
        Assert.Equal(["one", "two"], Files.GetAllTagsName().Order());
    }

    [Fact]
    public void ValidateNameIsExist_ignores_case_and_the_tag_itself()
    {
        AddTags("One");
        // No code, and "ONE" matches the saved "One" ignoring case.
        Assert.True(Tages.ValidateNameIsExist(new ArcTageOutDto { Name = "ONE" }));
        // A different tag (code 2) using the same name counts as a clash.
        Assert.True(Tages.ValidateNameIsExist(new ArcTageOutDto { TageCode = 2, Name = "one" }));
        // The tag's own name does not count against it.
        Assert.False(Tages.ValidateNameIsExist(new ArcTageOutDto { TageCode = 1, Name = "One" }));
    }
}
