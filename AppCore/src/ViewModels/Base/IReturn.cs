namespace AppCore.ViewModels.Base
{
    /// <summary>
    /// Marks a sub view model that hands a result of type T back to the view model that showed it
    /// (ShowSubViewModel / ReturnResult).
    /// </summary>
    public interface IReturn<T>
    {
    }
}
