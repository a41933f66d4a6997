// Replacement for MvvmCross written for this project: the layout-inflater factory behind BindingInflate. It
// creates each element through the platform inflater (after expanding abbreviations such as "Mvx.MvxListView")
// and binds the new view from its attributes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public class MvxBindingLayoutInflaterFactory : Java.Lang.Object, LayoutInflater.IFactory2
    {
        static IDictionary<string, string> _abbreviations = new Dictionary<string, string> { { "Mvx", "MvvmCross.Platforms.Android.Binding.Views" } };
        static readonly object _lock = new object();

        readonly MvxBindingContext _bindingContext;

        public MvxBindingLayoutInflaterFactory(MvxBindingContext bindingContext) { _bindingContext = bindingContext; }

        /// <summary>Set by the setup from its ViewNamespaceAbbreviations (the platform inflater finds types by full name).</summary>
        public static void Configure(IDictionary<string, string> abbreviations)
        {
            lock (_lock) _abbreviations = new Dictionary<string, string>(abbreviations ?? new Dictionary<string, string>());
        }

        public static View Inflate(LayoutInflater inflater, int resourceId, ViewGroup root, bool attachToRoot, MvxBindingContext bindingContext)
        {
            var bindingInflater = inflater.CloneInContext(inflater.Context);
            bindingInflater.Factory2 = new MvxBindingLayoutInflaterFactory(bindingContext);
            return bindingInflater.Inflate(resourceId, root, attachToRoot);
        }

        public View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
        {
            var view = LayoutInflater.CreateViewByName(ExpandName(name), context, attrs);
            MvxAttributeHelpers.BindView(view, attrs, _bindingContext);
            return view;
        }

        public View OnCreateView(string name, Context context, IAttributeSet attrs) => OnCreateView(null, name, context, attrs);

        /// <summary>"Mvx.MvxListView" → "MvvmCross.Platforms.Android.Binding.Views.MvxListView" (by the abbreviations).</summary>
        static string ExpandName(string name)
        {
            var dot = name.IndexOf('.');
            lock (_lock)
                return dot > 0 && _abbreviations.TryGetValue(name.Substring(0, dot), out var ns) ? ns + name.Substring(dot) : name;
        }
    }
}
