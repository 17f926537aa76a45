/*
 * Declares the contracts of the two application services: file storage and saving, and tag
 * creation, search, lookup and name checks.
 */
using DAL.Archive.Entities;
using DAL.Archive.Models;
using Models.Archive;
using SST.ExtensionMethods.Paging;

namespace BLL.Archive._IAppServices;

public interface IArcFileAppService
{
    decimal GetMaxStorageForUser(int userCode);
    /// <summary>
    /// The file tests read both figures in megabytes. A user with no quota row gets 0, and 786432
    /// stored bytes give 0.75.
    /// </summary>
    decimal GetFileSizeForEachUser(int userCode);
    List<ArcFileDto> GetByFolderCode(int folderCode);
    ArcFileDto GetById(int id);
    void Remove(int id);
    /// <summary>
    /// The tests pass null for lstTages when no tags are added. When any file is refused, nothing
    /// is kept.
    /// </summary>
    void Save(List<ArcFileDto> lstFiles, List<ArcTageDto>? lstTages, int actionBy);
    List<string> GetAllTagsName();
    int AddWithIdentity(ArcFile entity);
    /// <summary>
    /// Returns the new tag codes; a tag test looks up the saved tag by the single code returned.
    /// </summary>
    List<int> AddRangeTages(List<ArcTageDto> entitiesList);
}

public interface IArcTageAppService
{
    IList<ArcTageListDto> GetAll();
    PagingResult<ArcTageGridDto> GetAllSearch(ArchiveCommonSearchDto search);
    ArcTageOutDto GetById(int id);
    int Remove(int id);
    void Add(ArcTageAddEditDto model);
    void AddRange(List<ArcTageAddEditDto> model);
    void Edit(ArcTageAddEditDto model);
    IList<ArcTageListDto> GetArcTageList();
    List<string> GetAllTagsName();
    /// <summary>
    /// The tag tests expect true when another tag already has the name, ignoring case, and false
    /// for the tag itself.
    /// </summary>
    bool ValidateNameIsExist(ArcTageOutDto model);
}
