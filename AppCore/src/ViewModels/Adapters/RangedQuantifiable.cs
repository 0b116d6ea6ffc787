namespace AppCore.ViewModels.Adapters
{
    /// <summary>
    /// Pairs a quantifiable item with the range its quantity moves in: up to Maximum, in steps of
    /// Increment.
    /// </summary>
    public class RangedQuantifiable<T> where T : IQuantifiable
    {
        public RangedQuantifiable(T quantifiable, int maximum, int increment)
        {
            Quantifiable = quantifiable;
            Maximum = maximum;
            Increment = increment;
        }

        public T Quantifiable { get; }

        public int Maximum { get; }

        public int Increment { get; }
    }
}
