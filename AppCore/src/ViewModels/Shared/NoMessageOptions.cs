namespace AppCore.ViewModels.Shared
{
    /// <summary>
    /// Result codes for a command that finishes without a message; they differ from
    /// ViewModelBase.NoError (0) and GeneralError (-1).
    /// </summary>
    public static class NoMessageOptions
    {
        public const int CommandCancelled = -2;
        public const int CommandInvalid = -3;
    }
}
