/*
 * Behavior tree tasks that read Unity's legacy Input class once per tick. The actions copy one
 * reading into a required shared variable and each returns Success, so they never block a
 * sequence. The readings are the accelerometer, an axis value, a held key or mouse button, and the
 * pointer position. The conditionals turn an edge query, down or up this frame, into Success or
 * Failure. They therefore succeed on a single frame per press or release and fail on every other
 * tick. OnReset puts each input back to a default such as KeyCode.None, button index 0 or the
 * Fire1 button.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityInput
{
    [TaskCategory("Basic/Input")]
    [TaskDescription("Stores the acceleration value.")]
    public class GetAcceleration : Action
    {
        [RequiredField]
        [Tooltip("The stored result")]
        public SharedVector3 StoredAcceleration;

        public override TaskStatus OnUpdate()
        {
            // The latest accelerometer reading is copied as is each tick, with no smoothing or
            // filtering here.
            StoredAcceleration.Value = Input.acceleration;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            StoredAcceleration = SharedVector3.FromVector3(Vector3.zero);
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Stores the value of the specified axis and stores it in a float.")]
    public class GetAxis2 : Action
    {
        [Tooltip("The name of the axis")]
        public SharedString AxisName;
        [Tooltip("Axis values are in the range -1 to 1. Use the multiplier to set a larger range")]
        public SharedFloat Multiplier;
        [RequiredField]
        [Tooltip("The stored result")]
        public SharedFloat StoredValue;

        public override TaskStatus OnUpdate()
        {
            // GetAxis applies the axis's sensitivity and gravity settings. After input stops, the
            // value eases back toward 0 over several frames rather than dropping at once.
            float result = Input.GetAxis(AxisName.Value);
            // When the multiplier variable is set to None, the axis value is stored unscaled.
            // Otherwise it is scaled: for example, 0.5 with a multiplier of 10 stores 5.
            if (!Multiplier.IsNone) {
                result *= Multiplier.Value;
            }

            StoredValue.Value = result;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            AxisName = SharedString.FromString(string.Empty);
            Multiplier = SharedFloat.FromFloat(1f);
            StoredValue = SharedFloat.FromFloat(0f);
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Stores the raw value of the specified axis and stores it in a float.")]
    public class GetAxisRaw : Action
    {
        [Tooltip("The name of the axis")]
        public SharedString AxisName;
        [Tooltip("Axis values are in the range -1 to 1. Use the multiplier to set a larger range")]
        public SharedFloat Multiplier;
        [RequiredField]
        [Tooltip("The stored result")]
        public SharedFloat StoredValue;

        public override TaskStatus OnUpdate()
        {
            // GetAxisRaw skips that smoothing, so keyboard input gives only -1, 0 or 1 before
            // scaling. For example, -1 with a multiplier of 3 stores -3.
            float result = Input.GetAxisRaw(AxisName.Value);
            if (!Multiplier.IsNone) {
                result *= Multiplier.Value;
            }

            StoredValue.Value = result;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            AxisName = SharedString.FromString(string.Empty);
            Multiplier = SharedFloat.FromFloat(1f);
            StoredValue = SharedFloat.FromFloat(0f);
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Stores the pressed state of the specified key.")]
    public class GetKeyPressed : Action
    {
        [Tooltip("The key to test.")]
        public KeyCode Key;
        [RequiredField]
        [Tooltip("The stored result")]
        public SharedBool IsPressed;

        public override TaskStatus OnUpdate()
        {
            // GetKey is true on every frame the key is held. KeyPressed, by contrast, only sees
            // the frame the key goes down.
            IsPressed.Value = Input.GetKey(Key);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            Key = KeyCode.None;
            IsPressed = SharedBool.FromBool(false);
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Stores the state of the specified mouse button.")]
    public class GetMouseButton2 : Action
    {
        [Tooltip("The index of the button")]
        public SharedInt ButtonIndex;
        [RequiredField]
        [Tooltip("The stored result")]
        public SharedBool IsPressed;

        public override TaskStatus OnUpdate()
        {
            // This reads the held state, so IsPressed stays true across frames while the button is
            // down. Index 0 is the primary button, 1 the secondary and 2 the middle.
            IsPressed.Value = Input.GetMouseButton(ButtonIndex.Value);
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            ButtonIndex = SharedInt.FromInt(0);
            IsPressed = SharedBool.FromBool(false);
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Stores the mouse position.")]
    public class GetMousePosition : Action
    {
        [RequiredField]
        [Tooltip("The stored result")]
        public SharedVector2 StoredPosition;

        public override TaskStatus OnUpdate()
        {
            // Input.mousePosition is a Vector3 in screen pixels. Assigning it to the Vector2
            // variable keeps x and y and drops z.
            StoredPosition.Value = Input.mousePosition;
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            StoredPosition = SharedVector2.FromVector2(Vector2.zero);
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Returns success when the specified button is pressed.")]
    public class ButtonPressed : Conditional
    {
        [Tooltip("The name of the button")]
        public SharedString ButtonName;

        public override TaskStatus OnUpdate()
        {
            // GetButtonDown is true only during the frame the button went down. A tree ticking
            // this task every frame therefore gets one Success per press.
            if (!Input.GetButtonDown(ButtonName.Value)) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            // Fire1 is one of the buttons in Unity's default Input Manager, so a reset task names
            // a button that normally exists.
            ButtonName = SharedString.FromString("Fire1");
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Returns success when the specified button is released.")]
    public class ButtonReleased : Conditional
    {
        [Tooltip("The name of the button")]
        public SharedString ButtonName;

        public override TaskStatus OnUpdate()
        {
            // GetButtonUp is true only on the frame the button is let go, so holding or leaving it
            // idle yields Failure.
            if (!Input.GetButtonUp(ButtonName.Value)) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            ButtonName = SharedString.FromString("Fire1");
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Returns success when the specified key is pressed.")]
    public class KeyPressed : Conditional
    {
        [Tooltip("The key to test")]
        public KeyCode Key;

        public override TaskStatus OnUpdate()
        {
            // GetKeyDown is true only on the frame of the press, so holding the key afterwards
            // yields Failure on later ticks.
            if (!Input.GetKeyDown(Key)) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            Key = KeyCode.None;
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Returns success when the specified key is released.")]
    public class KeyReleased : Conditional
    {
        [Tooltip("The key to test")]
        public KeyCode Key;

        public override TaskStatus OnUpdate()
        {
            // GetKeyUp is true only on the frame the key is released.
            if (!Input.GetKeyUp(Key)) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            Key = KeyCode.None;
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Returns success when the specified mouse button is pressed.")]
    public class MouseButtonPressed : Conditional
    {
        [Tooltip("The button index")]
        public SharedInt ButtonIndex;

        public override TaskStatus OnUpdate()
        {
            // This is an edge query on the button index, so ticks with no new press this frame
            // fail.
            if (!Input.GetMouseButtonDown(ButtonIndex.Value)) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            ButtonIndex = SharedInt.FromInt(0);
        }
    }

    [TaskCategory("Basic/Input")]
    [TaskDescription("Returns success when the specified mouse button is pressed.")]
    public class MouseButtonReleased : Conditional
    {
        [Tooltip("The button index")]
        public SharedInt ButtonIndex;

        public override TaskStatus OnUpdate()
        {
            // GetMouseButtonUp is true only on the frame the button is released.
            if (!Input.GetMouseButtonUp(ButtonIndex.Value)) {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            ButtonIndex = SharedInt.FromInt(0);
        }
    }
}
