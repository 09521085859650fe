/*
 * On Awake, builds four ring meshes spaced by the task's ring steps. It assigns each mesh to the
 * matching weapon ring and scales that ring's collider transform so hover detection covers the
 * ring's band. The weapon must have at least four rings, and the task's step values must be set
 * before Awake.
 */
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class FireStormRingsGenerator : MonoBehaviour
    {
        [Header("Props")]
        public FireStormTask fireStormTask;
        public FireStormWeapon fireStormWeapon;
        [Header("Output")]
        public Mesh[] meshes;
        public bool generateNow;
        [Header("Params")]
        public float thickness = 0.5f;
        public int numVertices = 25;

        private void Awake()
        {
            Generate();
        }

        private void Generate()
        {
            meshes = new Mesh[4];

            for (var i = 0; i < 4; i++)
            {
                // Example: FirstRingsStep 1 and RingsStep 0.5 give radii 1, 1.5, 2 and 2.5.
                var radius = fireStormTask.FirstRingsStep + fireStormTask.RingsStep * i;

                var mesh = MeshGenerator.CreateRing(radius, false, thickness, numVertices);

                mesh.name = string.Format("Ring_{0}", i + 1);

                meshes[i] = mesh;

                fireStormWeapon.Rings[i].meshFilter.sharedMesh = mesh;
                var trans = fireStormWeapon.Rings[i].collider.transform;
                // Scale is the diameter plus one step, so radius 1.5 with step 0.5 gives 3.5.
                trans.localScale = Vector3.one * (radius * 2 + fireStormTask.RingsStep);
            }
        }
    }
}
