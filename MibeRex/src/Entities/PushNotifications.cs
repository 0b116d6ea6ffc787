using System.Collections.Generic;

namespace MibeRex.Entities
{
	/// <summary>
	/// Push notification settings: Android sender id and platform list.
	/// </summary>
	public class PushNotifications
	{
        public string AndroidSenderId { get; set; }
        public IEnumerable<string> Platforms { get; set; }
    }
}
