/*
 * Maps the running platform to the name of its asset bundle folder, so editor and player builds on
 * Windows or macOS load the same bundles.
 */
using UnityEngine;

namespace Rebellion.AssetBundles
{
    /// <summary>
    /// Names the running platform's asset bundle folder, which also names its manifest bundle.
    /// </summary>
    public static class AssetBundlePlatform
    {
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "OSX";
                // Every platform not listed above, Linux itself included, falls back to the Linux
                // folder.
                default:
                    return "Linux";
            }
        }
    }
}
