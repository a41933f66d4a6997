using System;
using System.IO;
using System.Threading.Tasks;

using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;

using MvvmCross.Platforms.Android;
using Syvatec.Core.Interfaces;
using Syvatec.Core.ViewModels;

namespace Syvatec.Droid.Utils
{
    /// <summary>
    /// Passes a received file to the dynamic fragment currently shown in the main activity.
    /// </summary>
    public class DisplayFile : MvxAndroidTask, IDisplayFile
    {
        public async Task ShowAsync(string file_name, string extension, System.IO.Stream file_stream)
        {
            // If SyvatecActivity.Activity is null, the ?. yields a null task, and a completed
            // task is awaited instead.
            await (SyvatecActivity.Activity?.CurrentDynamicFragment.ShowAsync(file_name, extension, file_stream) ?? Task.CompletedTask);
        }
    }
}
