/*
 * Stores archive file records and keeps the physical copies on disk in step with them. Save checks
 * every incoming name and size and reads the current records of files being edited. Then, inside
 * one transaction scope, it adds any new tags, links them to each file, writes each record and
 * finally moves the physical files. The scope completes only after all moves have run. Files live
 * under the branch folder at user code / folder code / file name, and new uploads are taken from a
 * per-user temp folder. Remove deletes the record first and removes the disk file only after the
 * commit reports changed rows.
 */
using AutoMapper;
using BLL.Archive._IAppServices;
using DAL.Archive;
using DAL.Archive.Entities;
using Models.Archive;
using Models.Archive.Resource;
using SharedKernel.Archive;
using SharedKernel.BLL;
using SharedKernel.Global.Helper;
using SST.ExtensionMethods;
using SST.Exceptions;
using System.IO.Compression;
using System.Transactions;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace BLL.Archive.AppServices;

public class ArcFileAppService(IUnitOfWork unitOfWork, IMapper mapper) : IArcFileAppService, ILogData
{
    private readonly IMapper _mapper = mapper;
    private readonly IUnitOfWork _unitOfWork = unitOfWork;
    /// <summary>
    /// Pads a user code to seven digits for folder names, so 42 becomes "0000042"; the temp,
    /// archive and delete paths all use this format.
    /// </summary>
    const string employeeCodeFormat = "0000000";
    /// <summary>
    /// Remove and AddRangeTages copy this onto the unit of work before they write.
    /// </summary>
    public LogData LogData { get; set; }
    #region Read

    public decimal GetMaxStorageForUser(int userCode)
    {
        return _unitOfWork.FileRepo.GetMaxStorageForUser(userCode);
    }

    public decimal GetFileSizeForEachUser(int userCode)
    {
        return _unitOfWork.FileRepo.GetFileSizeForEachUser(userCode);
    }

    public List<ArcFileDto> GetByFolderCode(int folderCode)
    {
        var result = _unitOfWork.FileRepo.GetByFolderCode(folderCode);
        if (result.Count > 0)
        {
            return _mapper.Map<List<ArcFileDto>>(result);
        }
        else
        {
            return [];
        }
    }

    public ArcFileDto GetById(int id)
    {
        var result = _unitOfWork.FileRepo.GetById(id);
        if (result == null)
        {
            // A missing id yields an empty DTO rather than null, so callers cannot use null to
            // detect absence.
            return new ArcFileDto { };
        }
        else
        {
            return _mapper.Map<ArcFileDto>(result);
        }
    }
    #endregion
    #region Save
    public void Remove(int id)
    {
        _unitOfWork.LogData = LogData;
        var file = _unitOfWork.FileRepo.GetById(id);
        if (file == null) throw new CustomException(ArchiveCommonRes.NotExistdata);
        _unitOfWork.FileRepo.Remove(id);
        var result = _unitOfWork.Commit();


        // Reading the record first keeps its owner, folder and name available after the row is
        // gone. The disk file is deleted only when the commit reported changed rows.
        if (result > 0)
        {
            DeleteFileFromFolder(file.UserCode, file.FolderCode, file.FileName);
        }
    }
    /// <summary>
    /// lstFiles may mix new entries (no FileCode) with edits. allIsNew decides the move path: all
    /// files are moved from the temp folder in one pass at the end, or each entity is moved with
    /// its old record for comparison.
    /// </summary>
    public void Save(List<ArcFileDto> lstFiles, List<ArcTageDto>? lstTages, int actionBy)
    {
        bool allIsNew = lstFiles.All(p => !p.FileCode.HasValue);

        List<int?> fileCodes = [];
        if (!allIsNew)
        {
            fileCodes.AddRange(lstFiles.Select(p => p.FileCode));
        }

        DateTime clientDateTime = HelperMethods.GetClientDateTime(DateTime.UtcNow);
        List<int> tagCodes = [];
        List<Action> fileMoves = [];


        foreach (var item in lstFiles)
        {
            // Path.GetFileName drops any directory part, so a name such as "a/b.txt" differs from
            // its result and is rejected. Names must be bare so they cannot point outside the
            // user's folder.
            if (item.FileName != Path.GetFileName(item.FileName))
            {
                throw new CustomException(ArchiveCommonRes.InvalidFileName);
            }

            // If no fileSize sent from the front we need to get the size from files inside the temp folder
            if (item.FileSize <= 0)
            {
                GetFileSize(item, actionBy);
            }

            // The comparison is strict, so a file of exactly 26214400 bytes passes. If the temp
            // file was not found, FileSize stays at zero or below and also passes.
            if (item.FileSize > 26214400/*25 MB*/)
            {
                throw new CustomException(ArchiveCommonRes.MsgInvalidFileSize);
            }
        }

        // Old records are read before anything is written, so SaveFileToFolder later sees the
        // folder and name each file had before this save. Codes with no stored record are left out
        // and handled as new files.
        Dictionary<int, ArcFileDto> oldFiles = [];
        if (!allIsNew)
        {
            foreach (var item in lstFiles)
            {
                if (item.FileCode is not null)
                {
                    var oldFile = _unitOfWork.FileRepo.GetById(item.FileCode.Value);
                    if (oldFile != null)
                    {
                        oldFiles[item.FileCode.Value] = _mapper.Map<ArcFileDto>(oldFile);
                    }
                }
            }
        }



        var lstEntity = _mapper.Map<List<ArcFileDto>, List<ArcFile>>(lstFiles);

        // Writes that enlist in this ambient scope roll back together if anything throws before
        // Complete is reached.
        using var scope = new TransactionScope(
            TransactionScopeOption.Required,
            new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
                Timeout = TransactionManager.MaximumTimeout
            },
            TransactionScopeAsyncFlowOption.Enabled);

        if (lstTages != null && lstTages.Count>0)
        {
            var names = GetAllTagsName();
            foreach (var t in lstTages)
            {
                t.Audit.CreatedBy = actionBy;
                t.Audit.CreationDate = clientDateTime;
                // Names are compared in lower case against the existing tag names, so "Invoice"
                // clashes with a stored "invoice".
                if (names.Contains(t.Name.ToLower()))
                    throw new CustomException(ArchiveCommonRes.OneOfNameUsedBeforeValidation);
            }

            tagCodes = AddRangeTages(lstTages);
        }

        foreach (var entity in lstEntity)
        {
            // Every newly added tag is attached to every file in the batch.
            foreach (var tageCode in tagCodes)
            {
                entity.ArcFileTages.Add(new ArcFileTage { TageCode = tageCode });
            }
            // Each file is validated and committed on its own. If the third file fails validation,
            // the first two were already written, and only the transaction scope undoes them.
            SaveSingleFile(entity, clientDateTime);

            if (allIsNew)
            {
                fileCodes.Add(entity.FileCode);
            }

            if (!allIsNew)
            {
                // The DTO is found by position, which relies on lstEntity keeping the order of
                // lstFiles.
                var fileFrontModel = lstFiles[lstEntity.IndexOf(entity)];

                var oldModel = oldFiles.ContainsKey(entity.FileCode)? oldFiles[entity.FileCode]:null;
                int sourceFolderCode = oldModel?.FolderCode ?? 0;
                // The move waits until every record is saved. Variables declared inside the loop
                // give each closure its own DTO, old record and source folder. When oldModel is
                // null, the move takes the new-file path from temp.
                fileMoves.Add(() => SaveFileToFolder(fileFrontModel, actionBy, sourceFolderCode, oldModel));
            }
        }
        // Disk moves run after all database writes but before Complete, so a move that throws
        // still stops the scope from completing.
        fileMoves.ForEach(move => move());


        if (allIsNew)
        {
            foreach (var model in lstFiles)
            {
                SaveFileToFolder(model, actionBy);
            }
        }

        scope.Complete();
    }
    public List<string> GetAllTagsName()
    {
        // Lower-cased so Save can test names case-insensitively with Contains.
        return _unitOfWork.ArcTageRepository.GetAllQueryable()
            .Select(p => p.Name.ToLower()).ToList();
    }

    #endregion
    #region Private actions
    private void SaveSingleFile(ArcFile entity, DateTime clientDateTime)
    {
        // A serial of zero means none was sent, so the repository's next serial is assigned before
        // validation.
        if (entity.FileSerial == 0)
        {
            entity.FileSerial = _unitOfWork.FileRepo.GetNextFileSerial();
        }
        var result = _unitOfWork.FileRepo.ValidateModel(entity);
        // ValidateModel reports problems as zero or negative codes. Each known code maps to a
        // message, and any other code, including 0, falls back to SaveFailed.
        if (result <= 0)
        {
            string message;
            switch (result)
            {
                case -1:
                    message = ArchiveCommonRes.FileNameAlreadyExist;
                    break;

                case -2:
                    message = ArchiveCommonRes.UserHaveNotAnyStorageSize;
                    break;

                case -3:
                    message = ArchiveCommonRes.UserReachedMaxStorageSize;
                    break;

                case -4:
                    message = ArchiveCommonRes.FileSerialAlreadyExist;
                    break;

                default:
                    message = ArchiveCommonRes.SaveFailed;
                    break;
            }

            throw new CustomException(message);
        }

        // A positive FileCode marks an existing record, which keeps its creation fields and only
        // gets modification stamps. New records get FileDate as the date part of the client time,
        // so 14:30 becomes midnight of the same day.
        if (entity.FileCode > 0)
        {
            entity.ModificationDate = clientDateTime;
            entity.ModificationDateHijri = DateUtilities.ConvertDateToHijri(clientDateTime, 0);
            _unitOfWork.FileRepo.Edit(entity);
           
        }
        else
        {
            entity.FileDate = clientDateTime.Date;
            entity.CreationDate = clientDateTime;
            entity.CreationDateHijri = DateUtilities.ConvertDateToHijri(clientDateTime, 0);
            AddWithIdentity(entity);
        }
        // For new records this follows the commit already made in AddWithIdentity; for edits it is
        // the only commit.
        _unitOfWork.Commit();
    }

    public int AddWithIdentity(ArcFile entity)
    {
        _unitOfWork.FileRepo.Add(entity);
        return _unitOfWork.Commit();
    }
    public List<int> AddRangeTages(List<ArcTageDto> entitiesList)
    {
        _unitOfWork.LogData = LogData;

        var entities = _mapper.Map<List<ArcTage>>(entitiesList);
        _unitOfWork.ArcTageRepository.AddRange(entities);
        _unitOfWork.Commit();
        // Codes are read after Commit, in the same order as entitiesList, and Save attaches all of
        // them to each file.
        return entities.Select(e => e.TageCode).ToList();
    }
    #endregion
    #region File Actions
    /// <summary>
    /// Fills FileSize from the uploaded copy in the acting user's temp folder and casts the length
    /// to int. When no such file exists, the size is left unchanged.
    /// </summary>
    private void GetFileSize(ArcFileDto model, int actionBy)
    {
        var basePath = ApplicationContext.AppConfiguration.BranchFolder;
        var userCode = actionBy.ToString(employeeCodeFormat);
        var filePath = Path.Combine(basePath,
                                    ApplicationContext.AppConfiguration.TempArchiveFolder,
                                    userCode,
                                    model.FileName);
        if (File.Exists(filePath))
        {
            var info = new FileInfo(filePath);
            model.FileSize = (int)info.Length;
        }
    }
    private void DeleteFileFromFolder(int userCode, int? folderCode, string fileName)
    {
        LocalStorageManagement localStorageManagement = new();
        var archivePath = ApplicationContext.AppConfiguration.BranchFolder;
        // A null folder code becomes 0, so the path is owner/0/fileName under the branch folder.
        localStorageManagement.DeleteFile(archivePath, Path.Combine(userCode.ToString(employeeCodeFormat), folderCode.GetValueOrDefault().ToString()),
                                     fileName);
    }

    /// <summary>
    /// Places the physical file for one saved record. Without oldFile it moves the upload from
    /// temp; with oldFile it moves or renames the stored copy from sourceFolderCode to the DTO's
    /// folder and name. A missing source file is skipped without error, and an existing target is
    /// deleted first because File.Move does not overwrite.
    /// </summary>
    private void SaveFileToFolder(ArcFileDto file,int actionBy, int sourceFolderCode = 0, ArcFileDto? oldFile = null)
    {
        string basePath = ApplicationContext.AppConfiguration.BranchFolder;
        var userCode = actionBy.ToString(employeeCodeFormat);
        string GetFolderPath(int folderCode) => Path.Combine(basePath, userCode, folderCode.ToString());

        if (oldFile is null)
        {
            // New file - move from temp folder
            string tempFile = Path.Combine(basePath,
                ApplicationContext.AppConfiguration.TempArchiveFolder, userCode, file.FileName);
            string targetPath = Path.Combine(GetFolderPath(file.FolderCode!.Value), file.FileName);
          
            // Created even when the temp file is missing, so an empty folder can remain.
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);

            if (File.Exists(tempFile))
            {
                if (File.Exists(targetPath)) File.Delete(targetPath);
                File.Move(tempFile, targetPath);
            }
            return;
        }


        int destFCode = file.FolderCode!.Value;
        string oldName = oldFile.FileName;
        string newName = file.FileName;

        bool moved = sourceFolderCode != destFCode;
        // Case-insensitive, so a change only in letter case, such as "Report.pdf" to "report.pdf",
        // counts as no rename and the file is left alone.
        bool renamed = !string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase);

        string oldPhysPath = Path.Combine(GetFolderPath(sourceFolderCode), oldName);

        // Move (and maybe rename)
        if (moved)
        {
            // The new name is used here, so a move also applies any rename in one step.
            string newPhysPath = Path.Combine(GetFolderPath(destFCode), newName);

            Directory.CreateDirectory(Path.GetDirectoryName(newPhysPath)!);

            if (File.Exists(oldPhysPath))
            {
                if (File.Exists(newPhysPath)) File.Delete(newPhysPath);
                File.Move(oldPhysPath, newPhysPath);
            }
            return;
        }


        // Rename only
        if (renamed)
        {
            // Source and destination folder are the same here, so no directory needs creating.
            string newPhysPath = Path.Combine(GetFolderPath(destFCode), newName);

            if (File.Exists(oldPhysPath))
            {
                if (File.Exists(newPhysPath)) File.Delete(newPhysPath);
                File.Move(oldPhysPath, newPhysPath);
            }
        }
    }

    #endregion
}
