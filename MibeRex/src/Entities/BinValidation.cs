/*
 * Single flag reporting whether a PIN is required.
 */
using System.ComponentModel.DataAnnotations;

namespace MibeRex.Entities
{
    public class BinValidation
    {
        public bool IsPinRequired { get; set; }
    }
}
