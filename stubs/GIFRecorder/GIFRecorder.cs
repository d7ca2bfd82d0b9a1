// Stand-in for the game's GIF recorder (capture and share): records nothing (that needs a renderer and a device) and finds neither Facebook nor Twitter installed.
using UnityEngine;

public class GIFRecorder : MonoBehaviour
{
    // There is no device to ask, so no sharing app is installed.
    public static bool IsFacebookInstalled() { return false; }

    public static bool IsTwitterInstalled() { return false; }

    // With no rendered frames there is nothing to capture, save or preview.
    public void StartRecord() { }

    public void PauseRecord() { }

    public void StartSave() { }

    public void StopPreview() { }
}
