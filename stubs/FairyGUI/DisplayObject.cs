// Stand-in for FairyGUI's display objects and textures (this machine has no Unity UI, and draws nothing).
// Painting mode gives the object a RenderTexture of its size that nothing is
// drawn into; TransformRect moves a rect between the spaces of two objects by their positions.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();

    public class EventListener
    {
        private EventCallback0 _callbacks;

        public void Add(EventCallback0 callback)
        {
            _callbacks -= callback;
            _callbacks += callback;
        }

        internal void Call() => _callbacks?.Invoke();
    }

    public enum BlendMode
    {
        Normal,
        None,
        Add,
        Multiply,
        Screen,
        Erase,
        Mask,
        Below,
        Off,
    }

    public struct Margin
    {
    }

    public class DisplayObject
    {
        private int _paintingMode;
        private bool _disposed;

        public EventListener onAddedToStage { get; } = new EventListener();

        public EventListener onRemovedFromStage { get; } = new EventListener();

        public Container parent { get; internal set; }

        public float x { get; set; }

        public float y { get; set; }

        public Vector2 size { get; set; }

        public BlendMode blendMode { get; set; }

        /// <summary>What the object is drawn into while in painting mode.</summary>
        public NGraphics paintingGraphics { get; private set; }

        /// <summary>The stage, while the object is on it; null otherwise.</summary>
        public Stage stage
        {
            get
            {
                var obj = this;
                while (obj.parent != null) obj = obj.parent;
                return obj as Stage;
            }
        }

        /// <summary>
        /// Draws the object into a texture from now on, for each requestor (a bit) until it leaves; the first
        /// one makes the texture, of the object's size.
        /// </summary>
        public void EnterPaintingMode(int requestorId, Margin? extend)
        {
            var first = _paintingMode == 0;
            _paintingMode |= requestorId;
            if (!first) return;

            var width = Mathf.RoundToInt(size.x);
            var height = Mathf.RoundToInt(size.y);
            paintingGraphics ??= new NGraphics();
            var old = paintingGraphics.texture?.nativeTexture;
            if (old == null || old.width != width || old.height != height)
            {
                paintingGraphics.texture = new NTexture(new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32));
            }
        }

        /// <summary>The requestor stops asking for painting mode; the texture is kept for the next time.</summary>
        public void LeavePaintingMode(int requestorId)
        {
            if (_paintingMode == 0 || _disposed) return;
            _paintingMode ^= requestorId;
        }

        /// <summary>The rect, given in this object's space, in the target's space (the stage's when null).</summary>
        public Rect TransformRect(Rect rect, DisplayObject targetSpace)
        {
            var offset = GlobalPosition() - (targetSpace?.GlobalPosition() ?? Vector2.zero);
            return new Rect(rect.x + offset.x, rect.y + offset.y, rect.width, rect.height);
        }

        private Vector2 GlobalPosition()
        {
            var position = Vector2.zero;
            for (var obj = this; obj != null; obj = obj.parent)
            {
                position += new Vector2(obj.x, obj.y);
            }

            return position;
        }

        /// <summary>Takes the object off its parent (and so off the stage); it is not used again.</summary>
        public virtual void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            parent?.RemoveChild(this);
        }

        internal virtual void CallStageEvent(bool added)
        {
            (added ? onAddedToStage : onRemovedFromStage).Call();
        }
    }

    public class Container : DisplayObject
    {
        private readonly List<DisplayObject> _children = new List<DisplayObject>();

        public DisplayObject AddChild(DisplayObject child)
        {
            child.parent?.RemoveChild(child);
            _children.Add(child);
            child.parent = this;
            if (stage != null) child.CallStageEvent(true);
            return child;
        }

        public DisplayObject RemoveChild(DisplayObject child)
        {
            if (child.parent != this) return child;
            var onStage = stage != null;
            _children.Remove(child);
            child.parent = null;
            if (onStage) child.CallStageEvent(false);
            return child;
        }

        internal override void CallStageEvent(bool added)
        {
            base.CallStageEvent(added);
            foreach (var child in _children.ToArray())
            {
                child.CallStageEvent(added);
            }
        }
    }

    public class Image : DisplayObject
    {
        private NTexture _texture;

        /// <summary>An image with no size yet takes the size of its first texture.</summary>
        public NTexture texture
        {
            get => _texture;
            set
            {
                _texture = value;
                if (value != null && size == Vector2.zero) size = new Vector2(value.width, value.height);
            }
        }

        /// <summary>The nine-slice grid, in texture pixels; null when the image is not sliced.</summary>
        public Rect? scale9Grid { get; set; }
    }

    public class NGraphics
    {
        public NTexture texture { get; set; }
    }

    /// <summary>A texture as the UI uses it: the whole native texture (uvRect 0..1), unrotated.</summary>
    public class NTexture
    {
        public Rect uvRect;
        public bool rotated;

        public NTexture(Texture texture)
        {
            nativeTexture = texture;
            uvRect = new Rect(0f, 0f, 1f, 1f);
        }

        public Texture nativeTexture { get; }

        public int width => nativeTexture.width;

        public int height => nativeTexture.height;
    }
}
