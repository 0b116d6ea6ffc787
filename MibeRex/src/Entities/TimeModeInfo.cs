/*
 * Pairs a TimeMode value with its display label.
 */
namespace MibeRex.Entities
{
	public class TimeModeInfo
	{
        public string Label { get; set; }
        public TimeMode Type { get; set; }
    }
}
