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
}
