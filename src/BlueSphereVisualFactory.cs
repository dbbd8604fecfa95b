/*
 * Builds a sphere primitive named Blue Sphere at a point, scales it evenly by size, colours it
 * blue and returns it.
 */
using UnityEngine;

namespace GrenadeLauncherMod
{
    internal static class BlueSphereVisualFactory
    {
        /// <summary>A blue sphere of the given diameter at the position.</summary>
        internal static GameObject Create(Vector3 position, float size)
        {
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.name = "Blue Sphere";
            sphere.transform.position = position;
            sphere.transform.localScale = Vector3.one * size;
            // In Unity, material gives this renderer its own copy, so other objects keep their
            // colour.
            sphere.GetComponent<Renderer>().material.color = Color.blue;
            return sphere;
        }
    }
}
