// Stand-in for Unity's UI module (UnityEngine.UI): graphics that keep their colour, text and
// texture for the host to read; nothing is drawn.
namespace UnityEngine.UI;

public sealed class CanvasScaler : Behaviour
{
    public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

    public ScaleMode uiScaleMode { get; set; }
    public Vector2 referenceResolution { get; set; }
}

public class Graphic : Behaviour
{
    public Color color { get; set; } = new(1f, 1f, 1f);
    public bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => (RectTransform)transform;
}

public sealed class Image : Graphic
{
}

public sealed class RawImage : Graphic
{
    public Texture texture { get; set; }
    public Rect uvRect { get; set; } = new(0f, 0f, 1f, 1f);
}

public sealed class Text : Graphic
{
    public string text { get; set; } = "";
    public int fontSize { get; set; }
    public TextAnchor alignment { get; set; }
    public FontStyle fontStyle { get; set; }
}
