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

        // The active, interactable button of that name; false if there is none on screen
        public static bool Press(string name)
        {
            foreach (KeyValuePair<Button, Action> click in new List<KeyValuePair<Button, Action>>(clicks))
            {
                Button button = click.Key;
                if (button != null && button.name == name && button.gameObject.activeInHierarchy && button.enabled && button.interactable)
                {
                    click.Value();
                    return true;
                }
            }
            return false;
        }
    }
}
