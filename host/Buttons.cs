using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RollerCoaster.Host
{
    // What each UI Button's OnClick calls, as the scenes wire it in the Unity editor; `press NAME` calls it
    public static class Buttons
    {
        static readonly Dictionary<Button, Action> clicks = new Dictionary<Button, Action>();

        public static Button Add(GameObject go, Action onClick)
        {
            Button button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
            clicks[button] = onClick;
            return button;
        }

        // A finger on the button and off again, as the game's own input (INPUT) sees a tap on it: the UI canvases
        // overlay the screen, so a button's position is its screen point
        static void Tap(Vector3 point)
        {
            Input.SetMouse(point, true);
            EngineLoop.Frame();
            Input.SetMouse(point, false);
        }

        // The active, interactable button of that name, tapped; false if there is none on screen
        public static bool Press(string name)
        {
            foreach (KeyValuePair<Button, Action> click in new List<KeyValuePair<Button, Action>>(clicks))
            {
                Button button = click.Key;
                if (button != null && button.name == name && button.gameObject.activeInHierarchy && button.enabled && button.interactable)
                {
                    Tap(button.transform.position);
                    click.Value();
                    return true;
                }
            }
            return false;
        }
    }
}
