/*
 * Supplies string key-value pairs, as a dictionary, for feedback.
 */
using System.Collections.Generic;

namespace AppCore.Services
{
    public interface IFeedbackDataProvider
    {
        IDictionary<string, string> GetData();
    }
}
