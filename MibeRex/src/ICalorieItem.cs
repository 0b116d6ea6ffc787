namespace MibeRex
{
    /// <summary>
    /// An item that carries calorie information
    /// </summary>
    public interface ICalorieItem
    {
        /// <summary>
        /// Null means no calorie figure is given; MaxCalories is null when there is no range.
        /// </summary>
        int? BaseCalories { get; }

        int? MaxCalories { get; }

        string CaloriesSeparator { get; }

        bool AdjustsParentCalories { get; }
    }
}
