// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>
    /// An orthographic camera looking along +z without rotation: screen (0,0)..(pixelWidth,pixelHeight) maps linearly to
    /// the world rectangle of height 2*orthographicSize and width height*aspect around the camera's position.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private float? aspectValue;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Object o in StandIn.Engine.FindObjects(typeof(Camera), false))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public float aspect
        {
            get { return aspectValue ?? (float)pixelWidth / pixelHeight; }
            set { aspectValue = value; }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float halfH = orthographicSize;
            float halfW = halfH * aspect;
            return new Vector3(
                p.x + (position.x / pixelWidth * 2f - 1f) * halfW,
                p.y + (position.y / pixelHeight * 2f - 1f) * halfH,
                p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float halfH = orthographicSize;
            float halfW = halfH * aspect;
            return new Vector3(
                ((position.x - p.x) / halfW + 1f) * 0.5f * pixelWidth,
                ((position.y - p.y) / halfH + 1f) * 0.5f * pixelHeight,
                position.z - p.z);
        }

        /// <summary>Nothing is drawn: a solid-colour camera clears its target texture to the background colour.</summary>
        public void Render()
        {
            if (targetTexture == null || clearFlags != CameraClearFlags.SolidColor) return;
            Color32 c = backgroundColor;
            for (int i = 0; i < targetTexture.pixels.Length; i++)
            {
                targetTexture.pixels[i] = c;
            }
        }
    }
}
