/*
 * Shows frame time and frames per second in green at the top-left of the screen. The frame time is
 * smoothed with an exponential moving average.
 */
using UnityEngine;
using System.Text;

public class FPSDisplay : MonoBehaviour
{
    float smoothedDeltaTime;

    GUIStyle style;

    Rect rect;

    void Start()
    {
        int w = Screen.width, h = Screen.height;

        style = new GUIStyle();

        rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        // Sizes follow screen height; for example, a 1080-pixel screen gives a 43-pixel font.
        style.fontSize = h * 4 / 100;
        style.normal.textColor = new Color(0.0f, 1.0f, 0.0f, 1.0f);
    }

    void Update()
    {
        // Each frame moves the average 10% toward the latest delta; for example, going from 0.020
        // s toward 0.010 s gives 0.019 s.
        smoothedDeltaTime += (Time.deltaTime - smoothedDeltaTime) * 0.1f;
    }

    void OnGUI()
    {
        float msec = smoothedDeltaTime * 1000.0f;
        float fps = 1.0f / smoothedDeltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }

    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
}
