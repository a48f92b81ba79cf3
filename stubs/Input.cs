// Stands in for the Unity engine's input system, so the scripts in src/ build and run outside it.
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// An action whose value the caller playing the device sets, and which it presses and
    /// releases. A disabled action reads default and sends no events.
    /// </summary>
    public class InputAction
    {
        public struct CallbackContext
        {
            public bool started, canceled;
        }

        public event Action<CallbackContext> started, canceled;
        bool enabled, pressed;
        object value;

        public void Enable() => enabled = true;

        public T ReadValue<T>() where T : struct => enabled && value is T held ? held : default;

        public void SetValue(object value) => this.value = value;

        public void Press()
        {
            if (!enabled || pressed) return;
            pressed = true;
            started?.Invoke(new CallbackContext { started = true });
        }

        public void Release()
        {
            if (!pressed) return;
            pressed = false;
            canceled?.Invoke(new CallbackContext { canceled = true });
        }
    }

    public class InputActionReference
    {
        public InputAction action;
    }
}
