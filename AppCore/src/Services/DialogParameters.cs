namespace AppCore.Services
{
    /// <summary>
    /// Title, message and button texts of a dialog shown by the platform.
    /// </summary>
    public class DialogParameters
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string PositiveButton { get; set; }
        public string NegativeButton { get; set; }
        public string NeutralButton { get; set; }
        public bool ApplyUniformNeutralButtonStyle { get; set; }
    }
}
