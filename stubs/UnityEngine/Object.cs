// Stands in for Unity's UnityEngine.Object, ScriptableObject and ShaderVariantCollection; Unity is not rebuilt here.
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class ScriptableObject : Object
    {
    }

    public class ShaderVariantCollection : Object
    {
        // Warming up shaders is a renderer's work: there is nothing to do here.
        public void WarmUp()
        {
        }
    }
}
