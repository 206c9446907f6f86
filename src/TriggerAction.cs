/*
 * Marks an action box with a prompt message, a target transform and an autoAction flag.
 */
using UnityEngine;

namespace Invector.CharacterController;

public class TriggerAction : MonoBehaviour
{
    public bool autoAction;
    public string message;
    public Transform target;
}
