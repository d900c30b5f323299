/*
 * Survives scene loads and can put the Android activity into fullscreen immersive mode. It does
 * this by calling setSystemUiVisibility on the window's decor view through Unity's Java bridge.
 * HideNavigationBar posts that call to the activity's UI thread, because Android view changes must
 * run there.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HideAndroidButtons : MonoBehaviour
{
    /// <summary>
    /// These values match Android's View.SYSTEM_UI_FLAG_ bit flags and are combined with bitwise
    /// OR.
    /// </summary>
    private const int FlagVisible = 0;

    private const int FlagLowProfile = 1;

    private const int FlagHideNavigation = 2;

    private const int FlagFullscreen = 4;

    private const int FlagLayoutStable = 256;

    private const int FlagLayoutHideNavigation = 512;

    private const int FlagLayoutFullscreen = 1024;

    private const int FlagImmersive = 2048;

    private const int FlagImmersiveSticky = 4096;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
    }

    void OnApplicationFocus(bool hasFocus)
    {
    }

    void HideNavigationBar()
    {
        // setSystemUiVisibility must run on the Android UI thread, so the call is wrapped in a
        // runnable and posted there.
        RunOnAndroidUiThread(SetSystemUiVisibility);
    }

    void RunOnAndroidUiThread(System.Action action)
    {
        // Fetches the current activity from UnityPlayer's static field. The using blocks release
        // the Java references once the runnable has been posted.
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject activity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            Debug.Log("runOnAndroidUiThread");
            activity.Call("runOnUiThread", new object[]
            {
                new AndroidJavaRunnable(action)
            });
        }
    }

    void SetSystemUiVisibility()
    {
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaObject androidJavaObject2 = androidJavaObject.Call<AndroidJavaObject>("getWindow", new object[0]))
        using (AndroidJavaObject androidJavaObject3 = androidJavaObject2.Call<AndroidJavaObject>("getDecorView", new object[0]))
        {
            Debug.Log("setSystemUiVisibilityInThread");
            // The combined value is 4 | 2 | 512 | 4096 = 4614: fullscreen, hide navigation, layout
            // hide navigation and immersive sticky. With immersive sticky, the system bars
            // reappear only briefly after a swipe.
            androidJavaObject3.Call("setSystemUiVisibility", new object[]
            {
                    FlagFullscreen | 2 | 512 | 4096
            });
        }
    }
}
