// Replacement for MvvmCross written for this project: text lookup (Localization), the JsonLocalization plugin
// and the file resource loader it reads through.
using System;
using System.Collections.Generic;
using System.IO;
using MvvmCross.Localization;
using MvvmCross.Plugin.ResourceLoader;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        /// <summary>The text, or the entry key itself when there is none.</summary>
        string GetText(string namespaceKey, string typeKey, string name);
        bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);
    }

    /// <summary>Looks texts up under (namespaceKey, typeKey) through the IMvxTextProvider registered in IoC;
    /// returns the key itself when there is no provider or no text.</summary>
    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        readonly string _namespaceName;
        readonly string _typeName;

        public MvxLanguageBinder(string namespaceName = null, string typeName = null)
        {
            _namespaceName = namespaceName;
            _typeName = typeName;
        }

        public virtual string GetText(string entryKey)
            => Mvx.IoCProvider.TryResolve(out IMvxTextProvider provider) && provider.TryGetText(out var text, _namespaceName, _typeName, entryKey)
                ? text : entryKey;
    }

    /// <summary>Texts held in memory, keyed by namespace, type and entry.</summary>
    public class MvxDictionaryTextProvider : IMvxTextProvider
    {
        readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        static string Key(string namespaceKey, string typeKey, string name) => $"{namespaceKey}|{typeKey}|{name}";

        public void AddOrReplace(string namespaceKey, string typeKey, string name, string value)
        {
            lock (_texts) _texts[Key(namespaceKey, typeKey, name)] = value;
        }

        public string GetText(string namespaceKey, string typeKey, string name)
            => TryGetText(out var text, namespaceKey, typeKey, name) ? text : name;

        public bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name)
        {
            lock (_texts) return _texts.TryGetValue(Key(namespaceKey, typeKey, name), out textValue);
        }
    }
}

namespace MvvmCross.Plugin.ResourceLoader
{
    public interface IMvxResourceLoader
    {
        /// <summary>The resource's text, or null when it does not exist.</summary>
        string GetTextResource(string resourcePath);
    }

    /// <summary>Reads resources as files relative to BaseDirectory (default: the application's base directory).</summary>
    public class MvxFileResourceLoader : IMvxResourceLoader
    {
        public MvxFileResourceLoader(string baseDirectory = null)
        {
            BaseDirectory = baseDirectory ?? AppContext.BaseDirectory;
        }

        public string BaseDirectory { get; }

        public virtual string GetTextResource(string resourcePath)
        {
            var path = Path.Combine(BaseDirectory, resourcePath.Replace('/', Path.DirectorySeparatorChar));
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}

namespace MvvmCross.Plugin.JsonLocalization
{
    public interface IMvxTextProviderBuilder
    {
        IMvxTextProvider TextProvider { get; }
        void LoadResources(string whichLocalisationFolder);
    }

    /// <summary>Loads, for each ResourceFiles entry (typeKey → file name), the flat JSON object (entry → text)
    /// <c>root/file.json</c> and then <c>root/folder/file.json</c> over it; missing files are skipped. Texts are
    /// kept under (generalNamespaceKey, typeKey, entry). The loader is the IMvxResourceLoader registered in IoC,
    /// else an MvxFileResourceLoader.</summary>
    public abstract class MvxTextProviderBuilder : IMvxTextProviderBuilder
    {
        readonly string _generalNamespaceKey;
        readonly string _rootFolderForResources;
        readonly MvxDictionaryTextProvider _textProvider = new MvxDictionaryTextProvider();

        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources)
        {
            _generalNamespaceKey = generalNamespaceKey;
            _rootFolderForResources = rootFolderForResources;
        }

        protected abstract IDictionary<string, string> ResourceFiles { get; }

        public IMvxTextProvider TextProvider => _textProvider;

        public virtual void LoadResources(string whichLocalisationFolder)
        {
            var loader = Mvx.IoCProvider.TryResolve(out IMvxResourceLoader l) ? l : new MvxFileResourceLoader();
            foreach (var entry in ResourceFiles)
            {
                Load(loader, $"{_rootFolderForResources}/{entry.Value}.json", entry.Key);
                if (!string.IsNullOrEmpty(whichLocalisationFolder))
                    Load(loader, $"{_rootFolderForResources}/{whichLocalisationFolder}/{entry.Value}.json", entry.Key);
            }
        }

        void Load(IMvxResourceLoader loader, string path, string typeKey)
        {
            var json = loader.GetTextResource(path);
            if (json == null) return;
            foreach (var text in Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json))
                _textProvider.AddOrReplace(_generalNamespaceKey, typeKey, text.Key, text.Value);
        }
    }
}
