/*
 * Reads the accelerometer every frame to classify device tilt and detect shaking, reporting both
 * through static events. A direction, center included, must stay unchanged for over half a second
 * before TiltedEvent fires once for it; any change restarts that wait. Shaking starts when
 * acceleration magnitude, with gravity removed, reaches 0.1 and ends when it falls below, each
 * event firing once per transition.
 */
using UnityEngine;
using System;

public class TiltController : MonoBehaviour
{
    private const float DIRECTION_TIME = 0.5f;
    /// <summary>
    /// Accelerometer reading, in g, beyond which the device counts as tilted along that axis.
    /// </summary>
    private const float TILT_CUTOFF = 0.2f;

    public enum TiltDirection
    {
        center,
        left,
        right,
        forward,
        back
    }

    public static event EventHandler<TiltControllerEventArgs> TiltedEvent;

    public static event Action ShakingStartedEvent;

    public static event Action ShakingEndedEvent;

    private float MinimumAccelMagnitude = 0.1f;

    private bool ShakingStarted;

    private float LastDirectionChangeTime;

    public TiltDirection currentDirection = TiltDirection.center;

    private static void OnTilted(TiltControllerEventArgs e)
    {
        EventHandler<TiltControllerEventArgs> handler = TiltedEvent;
        if (handler != null)
        {
            // The events are static, so there is no sender instance and null is passed.
            handler(null, e);
        }
    }
    private static void OnShakingStarted()
    {
        Action handler = TiltController.ShakingStartedEvent;
        if (handler != null)
        {
            handler();
        }
    }
    private static void OnShakingEnded()
    {
        Action handler = TiltController.ShakingEndedEvent;
        if (handler != null)
        {
            handler();
        }
    }
    void Start()
    {
        // Update uses gravity-free userAcceleration only when this is on; otherwise it uses raw
        // acceleration.
        Input.gyro.enabled = SystemInfo.supportsGyroscope;

    }

    // Update is called once per frame
    void Update()
    {
        float magnitude = 0.0f;
        if (Input.gyro.enabled)
        {
            // With a gyroscope, userAcceleration excludes gravity, so a still device reads near
            // zero; without one, raw acceleration includes gravity (1 g), which is taken off.
            magnitude = Input.gyro.userAcceleration.magnitude;
        }
        else
        {
            magnitude =  Mathf.Abs(Input.acceleration.magnitude - 1f);
        }



        TiltDirection direction = TiltDirection.center;

        // x is checked before z, so a device tilted on both axes reports left or right; for
        // example x = 0.3 with z = -0.5 gives right.
        if(Input.acceleration.x < -TILT_CUTOFF) {

            direction=TiltDirection.left;
        }
        else if (Input.acceleration.x > TILT_CUTOFF)
        {
            direction = TiltDirection.right;
        }
        else
        if (Input.acceleration.z < -TILT_CUTOFF)
        {
            direction = TiltDirection.forward;
        }
        else if (Input.acceleration.z > TILT_CUTOFF)
        {
            direction = TiltDirection.back;
        }

        // Starting as center with a change time of 0 means center itself is reported once it has
        // been held for 0.5 s.
        if (direction != currentDirection)
        {
            currentDirection = direction;
            LastDirectionChangeTime = Time.time;

        }
        else if (Time.time - LastDirectionChangeTime > DIRECTION_TIME)
        {
            TiltControllerEventArgs eventargs = new TiltControllerEventArgs(direction);
            OnTilted(eventargs);
            //lock the time so the event doesnt keep firing
            LastDirectionChangeTime = float.MaxValue;

        }
        // Below 0.1 a running shake ends; at or above it a shake starts, so each event fires only
        // when the state flips.
        if(MinimumAccelMagnitude > magnitude) {
            if (ShakingStarted)
            {
                OnShakingEnded();
                ShakingStarted = false;
            }
        }
        else if(!ShakingStarted){

            ShakingStarted = true;
            OnShakingStarted();

        }
       
    }
}

public class TiltControllerEventArgs : EventArgs
{
    public TiltController.TiltDirection Direction;

    public TiltControllerEventArgs(TiltController.TiltDirection direction)
    {
        this.Direction = direction;
    }
}
