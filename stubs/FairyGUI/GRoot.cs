// Stand-in for the FairyGUI UI library (this machine has no Unity UI): the UI objects, the UI root and the
// stage. An object's display object sits in its component's container; what is added under the stage (the
// root's container) is on stage and hears onAddedToStage, what leaves it onRemovedFromStage. Objects have
// a position and a size and nothing is drawn. No UI object is shown, so no touch lands on the UI.
using UnityEngine;

namespace FairyGUI
{
    public class GObject
    {
        public string name = string.Empty;

        /// <summary>What shows the object on the stage.</summary>
        public DisplayObject displayObject;

        private float _x, _y, _width, _height;

        public float x
        {
            get => _x;
            set { _x = value; HandleChanged(); }
        }

        public float y
        {
            get => _y;
            set { _y = value; HandleChanged(); }
        }

        public float width
        {
            get => _width;
            set { _width = value; HandleChanged(); }
        }

        public float height
        {
            get => _height;
            set { _height = value; HandleChanged(); }
        }

        /// <summary>The display object takes the object's position and size.</summary>
        internal void HandleChanged()
        {
            if (displayObject == null) return;
            displayObject.x = _x;
            displayObject.y = _y;
            displayObject.size = new Vector2(_width, _height);
        }
    }

    public class GComponent : GObject
    {
        public GComponent()
        {
            displayObject = new Container();
        }

        public GObject AddChild(GObject child)
        {
            ((Container)displayObject).AddChild(child.displayObject);
            return child;
        }

        public GObject RemoveChild(GObject child)
        {
            ((Container)displayObject).RemoveChild(child.displayObject);
            return child;
        }
    }

    /// <summary>A shape; it can show a display object of the caller's instead (SetNativeObject).</summary>
    public class GGraph : GObject
    {
        public GGraph()
        {
            displayObject = new DisplayObject();
        }

        /// <summary>Shows obj in the graph's place, at its position and size.</summary>
        public void SetNativeObject(DisplayObject obj)
        {
            if (displayObject == obj) return;
            var container = displayObject?.parent;
            container?.RemoveChild(displayObject);
            displayObject = obj;
            HandleChanged();
            if (obj != null) container?.AddChild(obj);
        }
    }

    public class GImage : GObject
    {
        public GImage()
        {
            displayObject = new Image();
        }

        /// <summary>Setting a texture sizes the image to it.</summary>
        public NTexture texture
        {
            get => ((Image)displayObject).texture;
            set
            {
                ((Image)displayObject).texture = value;
                if (value == null) return;
                width = value.width;
                height = value.height;
            }
        }
    }

    public class GRoot : GComponent
    {
        public static GRoot inst { get; } = new GRoot();

        private GRoot()
        {
            Stage.inst.AddChild(displayObject);
        }

        /// <summary>The UI object under the touch; none here.</summary>
        public GObject touchTarget => null;
    }

    public class Stage : Container
    {
        public static Stage inst { get; } = new Stage();

        public static bool isTouchOnUI => GRoot.inst.touchTarget != null;
    }
}
