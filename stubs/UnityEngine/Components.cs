// Stands in for the Unity engine: camera, renderers, text mesh, audio and the asset types (Sprite, AudioClip, TextAsset).
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [NonSerialized] static Camera mainCam;
        public bool orthographic = true;
        public float orthographicSize = 8f;
        /// <summary>
        /// Unity gives the first enabled camera tagged MainCamera, or null if there is none; this
        /// stub creates one on first use.
        /// </summary>
        public static Camera main
        {
            get
            {
                if (mainCam == null)
                {
                    var g = new GameObject("Main Camera", false);
                    mainCam = new Camera(); mainCam.go = g; g.comps.Add(mainCam);
                    g.transform.position = new Vector3(0f, 0f, -10f);
                }
                return mainCam;
            }
        }
        internal static void ResetMain() { mainCam = null; }
        float UnitsPerPixel => 2f * orthographicSize / Screen.height;
        /// <summary>
        /// Always uses orthographic math, whatever orthographic is set to, and ignores the camera's
        /// rotation, unlike Unity.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Plays nothing, unlike Unity.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }
}
