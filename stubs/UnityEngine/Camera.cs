// Stand-in for UnityEngine.Camera (Unity engine): keeps its settings and converts between world, viewport and screen points with real projection math against Screen or its target texture; renders nothing.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// A camera here starts orthographic by default, while a new Unity camera starts in
        /// perspective.
        /// </summary>
        [field: SerializeField] public bool orthographic { get; set; } = true;
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public RenderTexture targetTexture { get; set; }

        /// <summary>Normalised viewport rectangle on the screen.</summary>
        [field: SerializeField] public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }

        /// <summary>
        /// Here aspect is read-only and always derived from pixelRect, while Unity also lets it be
        /// set, which overrides the ratio until ResetAspect is called.
        /// </summary>
        public float aspect => pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f;

        /// <summary>The first enabled camera tagged MainCamera, as in Unity.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.gameObject.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render()
        {
        }

        private float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            float halfWidth = halfHeight * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            float halfWidth = halfHeight * aspect;
            if (halfHeight == 0f || halfWidth == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3((position.x - pixels.x) / pixels.width, (position.y - pixels.y) / pixels.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + position.x * pixels.width, pixels.y + position.y * pixels.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
    }
}
