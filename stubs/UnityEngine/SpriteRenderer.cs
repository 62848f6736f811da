// Stand-in for UnityEngine.SpriteRenderer (Unity engine): keeps the sprite, colour, flips and size; bounds come from the sprite and the transform; draws nothing.
namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public enum SpriteMaskInteraction
    {
        None = 0,
        VisibleInsideMask = 1,
        VisibleOutsideMask = 2
    }

    public sealed class SpriteRenderer : Renderer
    {
        static Material s_DefaultMaterial;

        // As in Unity: a new sprite renderer draws with the shared default sprite material ("Sprites-Default").
        public SpriteRenderer()
        {
            if (s_DefaultMaterial == null) s_DefaultMaterial = new Material((Shader)null) { name = "Sprites-Default" };
            sharedMaterial = s_DefaultMaterial;
        }

        [SerializeField] private Sprite currentSprite;
        [SerializeField] private Vector2 currentSize;

        public Sprite sprite
        {
            get { return currentSprite; }
            set
            {
                currentSprite = value;
                // As in Unity: in Simple mode the size follows the sprite.
                if (drawMode == SpriteDrawMode.Simple && value != null) currentSize = value.bounds.size;
            }
        }

        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public bool flipX { get; set; }
        [field: SerializeField] public bool flipY { get; set; }
        [field: SerializeField] public SpriteDrawMode drawMode { get; set; }
        [field: SerializeField] public SpriteMaskInteraction maskInteraction { get; set; }

        public Vector2 size
        {
            get { return currentSize; }
            set { currentSize = value; }
        }

        public override Bounds bounds
        {
            get
            {
                if (currentSprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = currentSprite.bounds;
                Vector3 localSize = drawMode == SpriteDrawMode.Simple ? local.size : new Vector3(currentSize.x, currentSize.y, 0f);
                Vector3 localCenter = drawMode == SpriteDrawMode.Simple ? local.center : Vector3.zero;
                if (flipX) localCenter.x = -localCenter.x;
                if (flipY) localCenter.y = -localCenter.y;
                // Only scale is applied to the centre and size, and the transform's rotation is
                // ignored, unlike Unity, whose bounds are the world-space box around the rotated
                // sprite.
                Vector3 scale = transform.lossyScale;
                Vector3 center = transform.position + Vector3.Scale(localCenter, scale);
                Vector3 worldSize = new Vector3(Mathf.Abs(localSize.x * scale.x), Mathf.Abs(localSize.y * scale.y), Mathf.Abs(localSize.z * scale.z));
                return new Bounds(center, worldSize);
            }
        }
    }
}
