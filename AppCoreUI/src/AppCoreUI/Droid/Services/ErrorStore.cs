/*
 * Formats each error as a text block and appends it to one file under the app's data folder. It
 * holds a lock so that concurrent calls do not interleave their blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.Content;
using AppCore.Logging;

namespace AppCoreUI.Droid.Services
{
    /// <summary>
    /// Appends each error, with its custom data, the app's tags and its own tags, to a log file in
    /// the app's data folder.
    /// </summary>
    public class ErrorStore : IErrorStore
    {
        private const string FileName = "errors.log";

        private readonly string _path;
        private readonly IList<string> _appTags;
        private readonly object _fileLock = new object();

        public ErrorStore(Context context, IList<string> appTags)
        {
            _path = Path.Combine(context.FilesDir, FileName);
            _appTags = appTags;
        }

        public void Store(Exception ex, IDictionary customData = null, IList<string> tags = null)
        {
            var entry = new StringBuilder();
            // Header line: the UTC time in round-trip format, then the app's tags followed by the
            // caller's, comma-separated in brackets. Null tags count as none.
            entry.AppendLine($"{DateTime.UtcNow:o} [{string.Join(", ", _appTags.Concat(tags ?? new List<string>()))}]");
            if (customData != null)
                foreach (DictionaryEntry item in customData)
                    entry.AppendLine($"{item.Key}: {item.Value}");
            // The exception text, with type, message and stack trace, closes the entry.
            entry.AppendLine(ex.ToString());

            lock (_fileLock)
                File.AppendAllText(_path, entry.ToString());
        }
    }
}
