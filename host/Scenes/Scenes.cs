using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RollerCoaster.Host
{
    // The scenes the game loads, each as the code that creates its objects (SceneManager.RegisterScene)
    public static class Scenes
    {
        public static void RegisterAll()
        {
            // The main menu and the world map states (0 and 3) share the scene "MainMenu"
            SceneManager.RegisterScene("MainMenu", MainMenuScene.Create);
            // The game and result states (1 and 2) share the scene "Game"; a level loads its environment scene
            // (EU, NORD_AMERICA, SUD_AMERICA, AFRICA, ASIA) additively
            SceneManager.RegisterScene("Game", GameScene.Create);
            Environments.Register();
        }
    }

    // Building blocks of the scenes: named objects, UI elements on a screen-space canvas (a canvas sits at the
    // origin, so UI positions are screen pixels), blank art
    public static class Make
    {
        public static GameObject Object(string name, Transform parent = null, bool active = true)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
                go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static T Object<T>(string name, Transform parent = null) where T : Component
        {
            return Object(name, parent).AddComponent<T>();
        }

        public static Vector3 At(float x, float y, float z = 0f)
        {
            return new Vector3(x, y, z);
        }

        public static GameObject Placed(string name, Transform parent, Vector3 localPosition, bool active = true)
        {
            GameObject go = Object(name, parent, active);
            go.transform.localPosition = localPosition;
            return go;
        }

        // A UI element: a RectTransform of that size at a position relative to its parent
        public static RectTransform Ui(string name, Transform parent, float x, float y, float width, float height, bool active = true)
        {
            GameObject go = Object(name, parent, active);
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(width, height);
            return rt;
        }

        public static Canvas Canvas(string name, Transform parent)
        {
            RectTransform rt = Ui(name, parent, 0, 0, Screen.width, Screen.height);
            Canvas canvas = rt.gameObject.AddComponent<Canvas>();
            rt.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1280, 720);
            return canvas;
        }

        public static Image Image(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 100, bool active = true)
        {
            return Ui(name, parent, x, y, width, height, active).gameObject.AddComponent<Image>();
        }

        // A full-screen overlay, hidden
        public static Image Fade(Transform parent)
        {
            Image fade = Image("Fade", parent, Screen.width * 0.5f, Screen.height * 0.5f, Screen.width, Screen.height, false);
            fade.color = Color.black;
            return fade;
        }

        public static Text Text(string name, Transform parent, string text = "", float x = 0, float y = 0)
        {
            Text t = Ui(name, parent, x, y, 200, 40).gameObject.AddComponent<Text>();
            t.text = text;
            return t;
        }

        // A button: an Image with a Button whose OnClick calls onClick (see Buttons)
        public static Button Button(string name, Transform parent, Action onClick, float x = 0, float y = 0, float width = 160, float height = 80)
        {
            Image image = Image(name, parent, x, y, width, height);
            return Buttons.Add(image.gameObject, onClick);
        }

        // A toggle: pressing it flips it, then its OnValueChanged runs with the new value
        public static Toggle Toggle(string name, Transform parent, float x, float y, Action<bool> onValueChanged, bool isOn = true)
        {
            Image image = Image(name, parent, x, y, 160, 60);
            Toggle toggle = image.gameObject.AddComponent<Toggle>();
            toggle.isOn = isOn;
            Buttons.Add(image.gameObject, () => { toggle.isOn = !toggle.isOn; onValueChanged(toggle.isOn); });
            return toggle;
        }

        public static Animator Animator(GameObject go)
        {
            return go.AddComponent<Animator>();
        }

        public static Material Material(string name)
        {
            Material m = new Material(Shader.Find("Standard"));
            m.name = name;
            return m;
        }

        public static AudioClip Clip(string name)
        {
            return new AudioClip { name = name, length = 1f };
        }

        public static Sprite Sprite(string name)
        {
            Sprite s = new Sprite();
            s.name = name;
            return s;
        }

        // A prefab: a root object made an asset before its scripts are added, so none of them wakes
        public static GameObject Prefab(string name)
        {
            return EngineLoop.Asset(new GameObject(name));
        }
    }
}
