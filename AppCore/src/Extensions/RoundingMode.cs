/*
 * Rounding direction choices: up, down, or Auto.
 */
namespace AppCore.Extensions
{
    public enum RoundingMode
    {
        Up,
        Down,
        Auto
    }
}
