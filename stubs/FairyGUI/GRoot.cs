// Stand-in for the FairyGUI UI library (this machine has no Unity UI): the UI root and the stage.
// No UI object is shown, so no touch lands on the UI.
namespace FairyGUI
{
    public class GObject
    {
        public string name = string.Empty;
    }

    public class GComponent : GObject
    {
    }

    public class GRoot : GComponent
    {
        public static GRoot inst { get; } = new GRoot();

        /// <summary>The UI object under the touch; none here.</summary>
        public GObject touchTarget => null;
    }

    public class Stage
    {
        public static bool isTouchOnUI => GRoot.inst.touchTarget != null;
    }
}
