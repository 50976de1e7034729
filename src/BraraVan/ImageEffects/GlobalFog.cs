using UnityEngine;

namespace BraraVan.ImageEffects.Modified
{
    /// <summary>
    /// Stand-in for the renderer's fog image effect: the camera's distance fog settings.
    /// Drawing the fog is the renderer's work.
    /// </summary>
    public class GlobalFog : MonoBehaviour
    {
        public bool distanceFog = true;
        public bool useRadialDistance = false;
        public float sceneStart = 0f;
        public float sceneEnd = 100f;
        public Color color = Color.white;
    }
}
