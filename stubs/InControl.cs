// Stand-in for InControl: input devices whose stick buttons the host presses.
namespace InControl
{
    using System.Collections.Generic;

    public class InputControl
    {
        public bool IsPressed;
    }

    public class InputDevice
    {
        public readonly InputControl LeftStickButton = new(), RightStickButton = new();
    }

    public class PlayerActionSet
    {
        public InputDevice Device;
    }

    public static class InputManager
    {
        public static readonly List<InputDevice> Devices = new();
    }
}
