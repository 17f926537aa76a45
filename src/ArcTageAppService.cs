/*
 * Manages archive tags through the unit of work. Lookups project entities into list, grid or
 * output DTOs. Writes copy LogData onto the unit of work, then add, edit or remove and commit.
 * Missing records yield empty DTOs on reads and a CustomException on edit or remove, and name
 * checks lower-case both sides so tag names compare case-insensitively.
 */
using AutoMapper;
using BLL.Archive._IAppServices;
using DAL.Archive;
using DAL.Archive.Entities;
using Models.Archive;
using Models.Archive.Resource;
using SharedKernel.Global.Dto;
using SharedKernel.Global.Helper;
using SST.ExtensionMethods;
using SST.ExtensionMethods.Paging;
using SST.Exceptions;

namespace BLL.Archive.AppServices;

public class ArcTageAppService(IUnitOfWork unitOfWork, IMapper mapper) : IArcTageAppService, ILogData
{
    private readonly IMapper _mapper = mapper;
    private readonly IUnitOfWork _unitOfWork = unitOfWork;

    public LogData LogData { get; set; }
    #region Read

    public IList<ArcTageListDto> GetAll()
    {
        var result = _unitOfWork.ArcTageRepository.GetAllQueryable()
            .Select(p => new ArcTageListDto
            {
                TageCode = p.TageCode,
                Name = p.Name
            }).ToList();
        // ToList never returns null, so an empty query ends in a fresh empty list.
        return result != null && result.Any() ? result : [];
    }
    public PagingResult<ArcTageGridDto> GetAllSearch(DAL.Archive.Models.ArchiveCommonSearchDto search)
    {
        var queryResult = _unitOfWork.ArcTageRepository.GetAllQueryable();

        // Quick search matches the text in either Name or Description; without it every tag is
        // paged.
        if (search.IsQuickSearch && !string.IsNullOrEmpty(search.SrchQuickSearch))
        {
            queryResult = queryResult.WhereIf(search.IsQuickSearch && !string.IsNullOrEmpty(search.SrchQuickSearch),
                p => p.Description.Contains(search.SrchQuickSearch) ||
                p.Name.Contains(search.SrchQuickSearch));
        }
        var result = queryResult
        .Select(p => new ArcTageGridDto
        {
            TageCode = p.TageCode,
            Name = p.Name,
            Description = p.Description == null ? string.Empty : p.Description
        })
        .ToPagingResult(search.PagingRequest);

        // A page with no items is replaced by a new default PagingResult instead of the queried
        // one.
        return result.Items != null && result.Items.Any() ? result : new PagingResult<ArcTageGridDto>();
    }

    public ArcTageOutDto GetById(int id)
    {
        var result = _unitOfWork.ArcTageRepository.GetById(id);
        if (result == null)
        {
            return new ArcTageOutDto();
        }
        else
        {
            return new ArcTageOutDto
            {
                TageCode = result.TageCode,
                Name = result.Name,
                Description = result.Description
            };
        }
    }
    #endregion
    #region Save
    public int Remove(int id)
    {
        _unitOfWork.LogData = LogData;

        var model = _unitOfWork.ArcTageRepository.GetById(id) ?? throw new CustomException(ArchiveCommonRes.NotExistdata);
        _unitOfWork.ArcTageRepository.Remove(model);
        return _unitOfWork.Commit();
    }
    public void Add(ArcTageAddEditDto model)
    {
        _unitOfWork.LogData = LogData;

        var entity = _mapper.Map<ArcTage>(model);
        _unitOfWork.ArcTageRepository.Add(entity);
        _unitOfWork.Commit();

    }
    public void AddRange(List<ArcTageAddEditDto> model)
    {
        _unitOfWork.LogData = LogData;

        var entities = _mapper.Map<List<ArcTage>>(model);
        _unitOfWork.ArcTageRepository.AddRange(entities);
        _unitOfWork.Commit();
    }
    public void Edit(ArcTageAddEditDto model)
    {
        _unitOfWork.LogData = LogData;
        var entity = _mapper.Map<ArcTage>(model);
        // Looked up only to throw when the tag does not exist. The update itself goes through Edit
        // with the model's code, which defaults to 0 when null.
        var editedEntity = _unitOfWork.ArcTageRepository.GetById(entity.TageCode) ?? throw new CustomException(ArchiveCommonRes.NotExistdata);

        _unitOfWork.ArcTageRepository.Edit(model.TageCode.GetValueOrDefault(), entity);
        _unitOfWork.Commit();
    }
    #endregion
    public IList<ArcTageListDto> GetArcTageList()
    {
        // Loads full entities and projects them in memory, unlike GetAll, which projects inside
        // the query.
        var result = _unitOfWork.ArcTageRepository.GetAllQueryable().ToList();
        return result != null && result.Any() ? result.Select(p => new ArcTageListDto
        {
            TageCode = p.TageCode,
            Name = p.Name,
        }).ToList() : [];
    }
    public List<string> GetAllTagsName()
    {
        return _unitOfWork.ArcTageRepository.GetAllQueryable()
            .Select(p => p.Name.ToLower()).ToList();
    }

    public bool ValidateNameIsExist(ArcTageOutDto model)
    {
        // When TageCode is set, the tag itself is excluded, so editing a tag without changing its
        // name is not reported as a clash; for a new tag every row is checked. For example, an
        // existing "Invoice" with code 5 and a model with code 5 and name "invoice" gives false.
        var exist = _unitOfWork.ArcTageRepository.GetAllQueryable().WhereIf(model.TageCode.HasValue, p => p.TageCode != model.TageCode)
            .Any(p => p.Name.ToLower() == model.Name.ToLower());
        return exist;
    }
}
