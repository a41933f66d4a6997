/*
 * Supplies the MvvmCross JSON localization builder with its list of text resources, built from
 * this assembly's own view model types rather than from a fixed list.
 */
using MvvmCross.Plugin.JsonLocalization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Syvatec.Core.Services
{
    /// <summary>
    /// Loads JSON text resources for the "Syvatec" namespace from the "Text" folder.
    /// </summary>
    public class TextProviderBuilder
        : MvxTextProviderBuilder
    {
        public TextProviderBuilder()
            : base("Syvatec", "Text")
        {
        }
        
        /// <summary>
        /// Maps each type name to itself, so LoginViewModel becomes both key and resource name,
        /// while BaseViewModel is left out; two types sharing a name in different namespaces would
        /// make ToDictionary throw.
        /// </summary>
        protected override IDictionary<string, string> ResourceFiles
            => GetType()
                .GetTypeInfo()
                .Assembly
                .GetTypes()
                .Where(t => t.Name.EndsWith("ViewModel"))
                .Where(t => !t.Name.StartsWith("Base"))
                .ToDictionary(t => t.Name, t => t.Name);
    }
}
