/*
 * Messages for refused operations. The tests compare the thrown exception's Message with these
 * exact strings, so editing a text changes what the tests expect.
 */
namespace Models.Archive.Resource;

public static class ArchiveCommonRes
{
    public const string NotExistdata = "The data does not exist.";
    /// <summary>
    /// The tests refuse 26214401 bytes, which is 25 × 1048576 + 1, one byte over.
    /// </summary>
    public const string MsgInvalidFileSize = "The file size must not exceed 25 MB.";
    public const string OneOfNameUsedBeforeValidation = "One of the names has been used before.";
    public const string FileNameAlreadyExist = "A file with this name already exists in the folder.";
    public const string UserHaveNotAnyStorageSize = "The user has no storage size.";
    public const string UserReachedMaxStorageSize = "The user has reached the maximum storage size.";
    public const string FileSerialAlreadyExist = "A file with this serial already exists.";
    public const string InvalidFileName = "The file name is not valid.";
    public const string SaveFailed = "Saving failed.";
}
