// Stand-in for InControl (the game's pad input library): controls whose state the host sets.
using System.Collections.Generic;

namespace InControl
{
    // A button-like control: IsPressed is this frame's state, WasPressed/WasReleased mean it
    // changed at the start of this frame.
    public class OneAxisInputControl
    {
        private static readonly List<OneAxisInputControl> changed = new List<OneAxisInputControl>();

        private bool state;
        private bool pending;
        private bool hasPending;
        private int changedFrame = -1;

        public bool IsPressed
        {
            get { return state; }
        }

        public bool WasPressed
        {
            get { return state && changedFrame == UnityEngine.Time.frameCount; }
        }

        public bool WasReleased
        {
            get { return !state && changedFrame == UnityEngine.Time.frameCount; }
        }

        // Host's part: the new state counts from the next frame.
        public virtual void SetState(bool pressed)
        {
            pending = pressed;
            if (!hasPending)
            {
                hasPending = true;
                changed.Add(this);
            }
        }

        internal static void BeginFrame()
        {
            if (changed.Count == 0) return;
            OneAxisInputControl[] list = changed.ToArray();
            changed.Clear();
            foreach (OneAxisInputControl c in list)
            {
                c.hasPending = false;
                if (c.pending == c.state) continue;
                c.state = c.pending;
                c.changedFrame = UnityEngine.Time.frameCount;
            }
        }
    }

    public class InputControl : OneAxisInputControl
    {
        public InputDevice Device { get; private set; }

        /// <summary>
        /// handle is ignored here, whereas in InControl it becomes the control's Handle.
        /// </summary>
        public InputControl(string handle, InputDevice device)
        {
            Device = device;
        }

        // Pressing a pad button makes its pad the active device.
        public override void SetState(bool pressed)
        {
            base.SetState(pressed);
            if (pressed && Device != null) InputManager.ActiveDevice = Device;
        }
    }

    public class PlayerAction : OneAxisInputControl
    {
        /// <summary>
        /// name and owner are ignored here, whereas InControl's PlayerAction keeps them and joins
        /// the owner's action set.
        /// </summary>
        public PlayerAction(string name, PlayerActionSet owner)
        {
        }
    }

    public abstract class PlayerActionSet
    {
        public InputDevice Device { get; set; }

        protected PlayerAction CreatePlayerAction(string name)
        {
            return new PlayerAction(name, this);
        }
    }

    public class InputDevice
    {
        public InputControl LeftTrigger { get; }
        public InputControl RightTrigger { get; }
        public InputControl Action1 { get; }
        public InputControl Action2 { get; }
        public InputControl Action3 { get; }
        public InputControl Action4 { get; }
        public InputControl LeftBumper { get; }
        public InputControl RightBumper { get; }
        public InputControl DPadUp { get; }
        public InputControl DPadDown { get; }
        public InputControl DPadLeft { get; }
        public InputControl DPadRight { get; }

        public InputDevice() : this("Pad")
        {
        }

        /// <summary>
        /// name is ignored here, whereas InControl's device keeps it as its Name.
        /// </summary>
        public InputDevice(string name)
        {
            LeftTrigger = new InputControl("Left Trigger", this);
            RightTrigger = new InputControl("Right Trigger", this);
            Action1 = new InputControl("A", this);
            Action2 = new InputControl("B", this);
            Action3 = new InputControl("X", this);
            Action4 = new InputControl("Y", this);
            LeftBumper = new InputControl("Left Bumper", this);
            RightBumper = new InputControl("Right Bumper", this);
            DPadUp = new InputControl("DPad Up", this);
            DPadDown = new InputControl("DPad Down", this);
            DPadLeft = new InputControl("DPad Left", this);
            DPadRight = new InputControl("DPad Right", this);
        }
    }

    public static class InputManager
    {
        // The pad last pressed; null once a keyboard key is pressed.
        public static InputDevice ActiveDevice { get; set; }

        internal static void BeginFrame()
        {
            OneAxisInputControl.BeginFrame();
        }
    }
}
