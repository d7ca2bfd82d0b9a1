// Stand-in for Unity's UnityEngine.Shader: a named shader; Find hands back one Shader per name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!found.TryGetValue(name, out Shader shader)) found[name] = shader = new Shader { name = name };
            return shader;
        }
    }
}
