/*
 * Holds the app-wide display options of a scene: the framerate, applied to the application, and
 * the app background colour, applied to the camera.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    [SerializeField]
    private int frameRate = 60;
    private ColorDisplay appBackground = new ColorDisplay("App Background", new Color32(0, 0, 0, 255));

    private void Awake()
    {
        Application.targetFrameRate = frameRate;
        Camera.main.backgroundColor = appBackground.color;
    }

    public void ChangeFramerate(int rate, bool saves)
    {
        frameRate = rate;
        Application.targetFrameRate = rate;
        if (saves) { FindObjectOfType<SaveManager>().Save(); }
    }

    public int GetFrameRate()
    {
        return frameRate;
    }

    public ColorDisplay GetAppBackgroundColor()
    {
        return appBackground;
    }

    public void SetAppBackground(Color32 color)
    {
        appBackground.color = color;
        Camera.main.backgroundColor = color;
        FindObjectOfType<SaveManager>().Save();
    }
}
