namespace AppCore.ViewModels.Base
{
    /// <summary>
    /// Navigation parameters made of a single id, for a target whose Init takes just the id.
    /// </summary>
    public class MvxIdParameters<T>
    {
        public MvxIdParameters()
        {
        }

        public MvxIdParameters(T id)
        {
            Id = id;
        }

        public T Id { get; set; }
    }
}
