// Stand-in for the controller input classes (InControl); written from the plug-in's calls.
namespace InControl
{
    public static class InputManager
    {
        public static InputDevice ActiveDevice { get; set; } = new InputDevice();
    }

    public class InputDevice
    {
        public InputControl RightStickButton { get; set; } = new InputControl();
        public InputControl Action4 { get; set; } = new InputControl();
    }

    public class InputControl
    {
        public bool IsPressed { get; set; }
        public bool WasPressed { get; set; }
    }
}
