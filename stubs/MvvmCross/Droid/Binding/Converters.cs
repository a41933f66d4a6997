// Replacement for MvvmCross written for this project: value converters, their registry (filled by the
// setup, by name and by scanning assemblies for "...ValueConverter"/"...Converter" classes) and the
// "Language" converter used by MvxLang and the app's Setup.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Binding;
using MvvmCross.Binding.ExtensionMethods;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter : IMvxValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) => MvxBindingConstant.UnsetValue;
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => MvxBindingConstant.UnsetValue;
    }

    /// <summary>Typed converter: a value that is not a TFrom (after a plain conversion) gives UnsetValue.</summary>
    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => MvxConverterCast.TryCast(value, out TFrom from) ? Convert(from, targetType, parameter, culture) : MvxBindingConstant.UnsetValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => MvxConverterCast.TryCast(value, out TTo to) ? ConvertBack(to, targetType, parameter, culture) : MvxBindingConstant.UnsetValue;

        /// <summary>
        /// This stub throws NotSupportedException for a direction that is not overridden, where
        /// MvvmCross throws NotImplementedException.
        /// </summary>
        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    static class MvxConverterCast
    {
        public static bool TryCast<T>(object value, out T result)
        {
            var safe = typeof(T).MakeSafeValue(value);
            if (safe is T t || (safe == null && default(T) == null))
            {
                result = safe == null ? default : (T)safe;
                return true;
            }
            result = default;
            return false;
        }
    }

    public interface IMvxValueConverterLookup
    {
        IMvxValueConverter Find(string converterName);
    }

    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterLookup, IMvxValueConverterRegistry
    {
        readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public IMvxValueConverter Find(string converterName)
        {
            lock (_converters) return converterName != null && _converters.TryGetValue(converterName, out var c) ? c : null;
        }

        public void AddOrOverwrite(string name, IMvxValueConverter converter)
        {
            lock (_converters) _converters[name] = converter;
        }

        /// <summary>Registers every concrete IMvxValueConverter class with a parameterless constructor under its
        /// name without the "ValueConverter" or "Converter" suffix.</summary>
        public void Fill(IEnumerable<Assembly> assemblies)
        {
            foreach (var type in assemblies.Distinct().SelectMany(a => a.GetTypes()))
            {
                if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters || !typeof(IMvxValueConverter).IsAssignableFrom(type)
                    || type.GetConstructor(Type.EmptyTypes) == null) continue;
                var name = type.Name;
                foreach (var suffix in new[] { "ValueConverter", "Converter" })
                    if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
                    {
                        name = name.Substring(0, name.Length - suffix.Length);
                        break;
                    }
                AddOrOverwrite(name, (IMvxValueConverter)Activator.CreateInstance(type));
            }
        }
    }
}

namespace MvvmCross.Localization
{
    using MvvmCross.Converters;

    /// <summary>The bound value is a text source (IMvxLanguageBinder / IMvxTextProvider-like object with GetText);
    /// the parameter is the key.</summary>
    public class MvxLanguageConverter : MvxValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = parameter as string;
            if (value is IMvxLanguageBinder binder) return binder.GetText(key);
            var getText = value?.GetType().GetMethod("GetText", new[] { typeof(string) });
            return getText != null ? getText.Invoke(value, new object[] { key }) : key;
        }
    }
}
