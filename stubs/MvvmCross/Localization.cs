// Stand-in for MvvmCross 5's Localization and JsonLocalization plugin: texts read from flat JSON resource files and looked up by namespace, type and name.
using System.Collections.Generic;
using System.IO;
using MvvmCross.Localization;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using Newtonsoft.Json;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);

        string GetText(string entryKey, params object[] args);
    }

    /// <summary>
    /// Looks texts up in the registered IMvxTextProvider (resolved on each call) under the
    /// namespace and type names given here.
    /// </summary>
    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string _namespaceName;
        private readonly string _typeName;

        public MvxLanguageBinder(string namespaceName = null, string typeName = null)
        {
            _namespaceName = namespaceName;
            _typeName = typeName;
        }

        public string GetText(string entryKey)
        {
            return Mvx.Resolve<IMvxTextProvider>().GetText(_namespaceName, _typeName, entryKey);
        }

        public string GetText(string entryKey, params object[] args)
        {
            return string.Format(GetText(entryKey), args);
        }
    }
}

namespace MvvmCross.Plugins.JsonLocalization
{
    public interface IMvxTextProviderBuilder
    {
    }

    /// <summary>
    /// On construction, reads "&lt;rootFolder&gt;/&lt;file&gt;.json" for each entry of
    /// ResourceFiles (type key → file name) through the registered IMvxResourceLoader. Each file
    /// is a flat JSON object of name → text, filed under the general namespace key and the type key.
    /// </summary>
    public abstract class MvxTextProviderBuilder : IMvxTextProviderBuilder
    {
        private readonly JsonDictionaryTextProvider _textProvider = new JsonDictionaryTextProvider();

        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolder)
        {
            var resourceLoader = Mvx.Resolve<IMvxResourceLoader>();
            foreach (var resourceFile in ResourceFiles)
            {
                var path = $"{rootFolder}/{resourceFile.Value}.json";
                if (!resourceLoader.ResourceExists(path))
                    throw new FileNotFoundException("Text resource not found", path);
                var texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(resourceLoader.GetTextResource(path));
                foreach (var text in texts)
                    _textProvider.Add(generalNamespaceKey, resourceFile.Key, text.Key, text.Value);
            }
        }

        protected abstract IDictionary<string, string> ResourceFiles { get; }

        public IMvxTextProvider TextProvider => _textProvider;

        /// <summary>
        /// A name that was not loaded is returned as its own text.
        /// </summary>
        private class JsonDictionaryTextProvider : IMvxTextProvider
        {
            private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

            public void Add(string namespaceKey, string typeKey, string name, string text)
            {
                _texts[LookupKey(namespaceKey, typeKey, name)] = text;
            }

            public string GetText(string namespaceKey, string typeKey, string name)
            {
                return _texts.TryGetValue(LookupKey(namespaceKey, typeKey, name), out var text) ? text : name;
            }

            private static string LookupKey(string namespaceKey, string typeKey, string name)
            {
                return $"{namespaceKey}|{typeKey}|{name}";
            }
        }
    }
}
