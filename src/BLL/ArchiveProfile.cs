/*
 * Configures AutoMapper. Files map both ways. A tag DTO's nested audit is flattened into the tag's
 * CreatedBy and CreationDate.
 */
using AutoMapper;
using DAL.Archive.Entities;
using Models.Archive;
using SharedKernel.Global.Dto;

namespace BLL.Archive;

public class ArchiveProfile : Profile
{
    public ArchiveProfile()
    {
        CreateMap<ArcFile, ArcFileDto>().ReverseMap();
        CreateMap<ArcTageDto, ArcTage>().IncludeMembers(p => p.Audit);
        // IncludeMembers above needs this map. MemberList.None skips validating the tag members
        // that an audit cannot fill.
        CreateMap<AuditDto, ArcTage>(MemberList.None);
        CreateMap<ArcTageAddEditDto, ArcTage>();
    }
}
