/*
 * Holds any .NET value inside a Java.Lang.Object so Android APIs can carry it, exposing it typed
 * through Item and untyped through IJavaWrapper.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Syvatec.Droid.Utils
{
    public class JavaWrapper<T> : Java.Lang.Object, IJavaWrapper
    {
        public JavaWrapper(T item)
        {
            _item = item;
        }

        readonly T _item;
        public T Item { get { return _item; } }

        object IJavaWrapper.Item { get { return _item; } }
    }
}
