using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RollerCoaster.Host
{
    // What each UI Button's OnClick calls, as the scenes wire it in the Unity editor; `press NAME` calls it when a
    // finger on the button would reach it
    public static class Buttons
    {
        static readonly Dictionary<Button, Action> clicks = new Dictionary<Button, Action>();

        // The panels that their clips take off the screen ("Close", a continent block's "MapBlockUnlock") and bring
        // back ("Open"), and whether each is on the screen before any clip plays
        static readonly Dictionary<Animator, bool> panels = new Dictionary<Animator, bool>();

        public static Button Add(GameObject go, Action onClick)
        {
            Button button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
            clicks[button] = onClick;
            return button;
        }

        public static Animator Panel(Animator animator, bool shown = false)
        {
            panels[animator] = shown;
            return animator;
        }

        // Whether the clips last played leave the object on the screen (one that is no panel always is)
        public static bool Shown(Animator animator)
        {
            if (animator == null || !panels.TryGetValue(animator, out bool shown))
                return true;
            switch (animator.lastPlayed)
            {
                case null: return shown;
                case "Close": case "MapBlockUnlock": return false;
                default: return true;
            }
        }

        // A finger on the button and off again, as the game's own input (INPUT) sees a tap on it: the UI canvases
        // overlay the screen, so a button's position is its screen point
        static void Tap(Vector3 point)
        {
            Input.SetMouse(point, true);
            EngineLoop.Frame();
            Input.SetMouse(point, false);
        }

        // The active, interactable button of that name that a tap at its point reaches, tapped; false if there is none
        public static bool Press(string name)
        {
            foreach (KeyValuePair<Button, Action> click in new List<KeyValuePair<Button, Action>>(clicks))
            {
                Button button = click.Key;
                if (button != null && button.name == name && button.gameObject.activeInHierarchy && button.enabled && button.interactable
                    && Reached(button.transform.position) == button)
                {
                    Tap(button.transform.position);
                    click.Value();
                    return true;
                }
            }
            return false;
        }

        // The button that the EventSystem hands a tap at this point to: with the point on the screen and the
        // EventSystem on, the one that holds the topmost UI graphic under it (later canvases and later siblings are
        // drawn over earlier ones; panels off the screen hold none); the tutorial's dark vignette, while shown, takes
        // every tap but those in its click zone
        static Button Reached(Vector3 point)
        {
            EventSystem events = UnityEngine.Object.FindObjectOfType<EventSystem>();
            if (point.x < 0 || point.x > Screen.width || point.y < 0 || point.y > Screen.height || events == null || !events.enabled)
                return null;
            DarkVignette vignette = UnityEngine.Object.FindObjectOfType<DarkVignette>();
            if (vignette != null && vignette._top_left.gameObject.activeInHierarchy && !RectTransformUtility.RectangleContainsScreenPoint(vignette._click_zone, point))
                return null;
            Button top = null;
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
                Raycast(canvas.transform, point, ref top);
            return top;
        }

        static void Raycast(Transform t, Vector3 point, ref Button top)
        {
            if (!t.gameObject.activeSelf || !Shown(t.GetComponent<Animator>()))
                return;
            Graphic graphic = t.GetComponent<Graphic>();
            if (graphic != null && graphic.enabled && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, point))
                top = t.GetComponentInParent<Button>();
            foreach (Transform child in t)
                Raycast(child, point, ref top);
        }
    }
}
