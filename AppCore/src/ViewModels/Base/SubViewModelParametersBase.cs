namespace AppCore.ViewModels.Base
{
    /// <summary>
    /// Navigation parameters of a sub view model. MessageId ties the sub view model's result to
    /// the call that showed it.
    /// </summary>
    public abstract class SubViewModelParametersBase
    {
        public string MessageId { get; set; }
    }
}
