/*
 * One validation message: a key, its text and a category.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using MibeRex.Converters;

namespace MibeRex.Entities
{
	public class ValidationMessage
	{
		[DataMember]
		public string Key { get; set; }

		[DataMember]
		public string Message { get; set; }

		/// <summary>
		/// Category is read through TolerantEnumConverter instead of the default enum handling.
		/// </summary>
		[DataMember]
        [JsonConverter(typeof(TolerantEnumConverter))]
        public ValidationCategory Category { get; set; }
	}
}
