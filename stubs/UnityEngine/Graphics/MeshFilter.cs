// Stand-in for Unity's UnityEngine.MeshFilter: holds the mesh of its GameObject.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Like Unity, reading `mesh` when there is none gives a new empty mesh.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh();
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }
}
