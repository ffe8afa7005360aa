using System;

namespace MideVia.Classes.Objects
{
    public enum PatchSeverity
    {
        Critical,
        Important,
        Moderate,
        Low
    }

    public enum Bitness
    {
        Any,
        x32,
        x64
    }

    public enum ProcessCallType
    {
        None,
        File,
        CommandPrompt,
        Plugin,
    }

    public enum ExecutionType
    {
        None,
        /// <summary>
        /// Executions of this type must carry a BackupFileAction, because XMLChangePatch casts
        /// Action to that type.
        /// </summary>
        BackedUpAndCopiedExistingFile,
        BackedUpExistingFolder,
        AddedNewFile,
        AddedNewFolder,
        RenameFile,
        RenameFolder,
        PermissionSetFolder,
        PermissionSetFile,
        ServiceStatusChange,
        RegistryChange,
        DBChange,
        ProcessChange
    }

    public enum PatchStatus
    {
        None,
        Downloading,
        Pending,
        Installing,
        Failed,
        Installed
    }

    /// <summary>
    /// These are the Win32 generic access bits. GENERIC_READ is the sign bit, so it needs an
    /// unchecked cast to fit in int.
    /// </summary>
    [Flags]
    public enum GenericRights
    {
        GENERIC_READ = unchecked((int)0x80000000),
        GENERIC_WRITE = 0x40000000,
        GENERIC_EXECUTE = 0x20000000,
        GENERIC_ALL = 0x10000000
    }

    public enum PatchFileAction
    {
        FileCreateOrUpdate,     //Create if file does not exist, always replace file if it exists      
        FileUpdateOnly,         //Only update if file exists
        FileRename,             //Rename the File
        FileDelete,             //Delete file

        FolderCreate,           //Create if folder does not exist
        FolderRename,           //Rename the Folder
        FolderDelete,           //Delete folder and any sub folders and files

        FilesInFolderDelete,    //Delete files
        FoldersInFolderDelete  //Delete folders 
    }

    public enum RegistryAction
    {
        CreateOrUpdate,         //Create registy key and or add value etc      
        Delete                  //Delete registy key
    }

    public enum PermissionFileType
    {
        FileName, 
        FilePath
    }

    public enum DatabaseType
    {
        MSAccess,
        MSSQLServer,
        Firebird,
        MSSQLServerCE,
    }

    public enum BuildRestrictionType
    {
        None,
        Equals,
        LessThan,
        GreaterThan,
        Between
    }

    /// <summary>
    /// None is zero and has no case in XMLChangePatch, so the file is only backed up and rewritten.
    /// </summary>
    public enum XMLChangeType
    {
        None,
        NodeAdd,
        NodeRename,
        NodeChangeValue,
        NodeRemove,
        AttributeAdd,
        AttributeRename,
        AttributeChangeValue,
        AttributeRemove,
        AddFreeText
    }

    public enum EndResult
    {
        None,
        Success,
        Fail,
        SoftFail,
    }
}
