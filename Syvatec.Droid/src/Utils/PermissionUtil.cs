using Android.Content;
using Android.Content.PM;
using Android.Widget;

namespace Syvatec.Droid.Utils
{
    public abstract class PermissionUtil
    {
        /// <summary>
        /// Check that all given permissions have been granted by verifying that each entry in the
        /// given array is of the value {@link PackageManager#PERMISSION_GRANTED}.
        /// </summary>
        public static bool VerifyPermissions(Android.Content.PM.Permission[] grantResults)
        {
            // At least one result must be checked.
            if (grantResults.Length < 1)
            {
                return false;
            }

            // Verify that each required permission has been granted, otherwise return false.
            foreach (Android.Content.PM.Permission result in grantResults)
            {
                if (result != Android.Content.PM.Permission.Granted)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
