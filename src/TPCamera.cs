/*
 * Orbits a camera around its target by yaw and pitch. Named states give a distance and height;
 * LateUpdate eases toward them unless ChangeState snaps them. Zoom writes into the current state's
 * entry, so each state keeps its own zoom.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Invector.CharacterController;

public class TPCamera : MonoBehaviour
{
    public Transform target;
    public string state = "Default";
    public Dictionary<string, (float distance, float height)> states = new()
    {
        ["Default"] = (3f, 1.6f),
        ["Crouch"] = (3f, 1f),
        ["Aim"] = (1.5f, 1.6f),
        ["CrouchAim"] = (1.5f, 1f),
    };
    public float yaw, pitch, distance = 3f, height = 1.6f;
    public float sensitivity = 3f, minPitch = -40f, maxPitch = 70f, minDistance = 1f, maxDistance = 6f;

    public void ChangeState(string name, bool smooth)
    {
        if (!states.ContainsKey(name))
        {
            Debug.LogWarning("Unknown camera state " + name);
            return;
        }
        state = name;
        if (!smooth)
            (distance, height) = states[name];
    }

    public void RotateCamera(float x, float y)
    {
        yaw += x * sensitivity;
        // Example: y -100 at sensitivity 3 gives pitch 300, clamped to 70.
        pitch = Mathf.Clamp(pitch - y * sensitivity, minPitch, maxPitch);
    }

    public void Zoom(float value)
    {
        var current = states[state];
        // Example: Default at 3 zoomed by 0.5 gives 2.5; the result never leaves 1 to 6.
        current.distance = Mathf.Clamp(current.distance - value, minDistance, maxDistance);
        states[state] = current;
    }

    void LateUpdate()
    {
        // Eases a fifth of the way to the state each frame.
        distance += (states[state].distance - distance) * 0.2f;
        height += (states[state].height - height) * 0.2f;
        transform.rotation = Quaternion.Euler(pitch, yaw, 0);
        // At yaw 0 and pitch 0 the camera sits at the target plus (0, 1.6, -3).
        transform.position = target.position + Vector3.up * height + transform.rotation * new Vector3(0, 0, -distance);
    }
}
