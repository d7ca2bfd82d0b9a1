// Stand-in for Unity's UnityEngine.Material: keeps its shader and the values set on it; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { m_Shader = shader; }

        public Texture mainTexture
        {
            get => m_Textures.TryGetValue("_MainTex", out Texture t) ? t : null;
            set => m_Textures["_MainTex"] = value;
        }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

        /// <summary>
        /// Always reports success and sets no render state, where Unity makes the pass active for
        /// the draws that follow.
        /// </summary>
        public bool SetPass(int pass) => true;
    }
}
