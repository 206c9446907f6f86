/*
 * Keeps the character's state and the steps that act on it each frame: ground check and velocity,
 * instant actions, facing, ray probes for low ceilings, walls, steep ground and action objects,
 * rolling, HUD stamina and debug logs. The steps share the flags here; actions is true while any
 * action, the ladder or a roll is under way, and it holds off new actions and free turning.
 * InitialSetup has to run before the rest, which use the body, camera and HUD it looks up.
 */
using UnityEngine;

namespace Invector.CharacterController;

public abstract class ThirdPersonAnimator : MonoBehaviour
{
    public InputType inputType = InputType.KeyBoard;
    public bool lockPlayer, pressToCrouch, debugMode;
    public float startingStamina = 100f, slopeLimit = 45f;
    public float runSpeed = 4f, sprintSpeed = 6f, crouchSpeed = 2f, ladderSpeed = 2f, rollSpeed = 6f, jumpForce = 5f;
    public float height = 1.8f, groundDistance = 0.1f, stopMoveDistance = 0.5f, actionDistance = 1f;

    public Vector2 input;
    public float speed, currentStamina;
    public bool canSprint, onGround, aiming, crouch, autoCrouch, jump, quickTurn180, usingLadder, stopMove;
    public bool climbUp, stepUp, jumpOver, enterLadderBottom, enterLadderTop, exitLadderBottom, exitLadderTop;
    public TPCamera tpCamera;
    public HUDController hud;
    public Transform matchTarget;

    // Rays start inside the character's own capsule, which they pass over. Times are in seconds.
    const float knee = 0.5f, chest = 1.3f, rollTime = 0.5f, quickTurnTime = 0.2f;
    Rigidbody body;
    /// <summary>
    /// Countdowns in seconds for a roll and a quick turn.
    /// </summary>
    float rolling, turning;

    public bool actions => climbUp || stepUp || jumpOver || enterLadderBottom || enterLadderTop || exitLadderBottom || exitLadderTop
        || usingLadder || rolling > 0;

    /// <summary>
    /// Input turned by the camera's yaw: at yaw 90, input (0, 1) points along +x.
    /// </summary>
    Vector3 InputDirection => Quaternion.Euler(0, tpCamera.yaw, 0) * new Vector3(input.x, 0, input.y);

    // True where the nearest collider along the ray is solid, not a trigger.
    bool Solid(Vector3 origin, Vector3 direction, float distance, out RaycastHit hit) =>
        Physics.Raycast(origin, direction, out hit, distance) && !hit.collider.isTrigger;

    protected void InitialSetup()
    {
        body = GetComponent<Rigidbody>();
        tpCamera = FindObjectOfType<TPCamera>();
        hud = FindObjectOfType<HUDController>();
        tpCamera.target = transform;
        currentStamina = startingStamina;
    }

    protected void UpdateMotor()
    {
        var wasGrounded = onGround;
        var rise = body.velocity.y;
        // Standing at y 0, the ray from y 0.5 passes over the own capsule and meets the ground top
        // at 0.5, within 0.6. A body still rising isn't grounded, so a jump can leave the ground.
        onGround = Solid(transform.position + Vector3.up * knee, Vector3.down, knee + groundDistance, out var ground) && rise <= 0;
        if (onGround)
        {
            // Snapping to the hit point keeps y exactly on the surface.
            transform.position = ground.point;
            // Landing ends a jump; a jump set while grounded launches the body.
            if (!wasGrounded)
                jump = false;
            rise = jump ? jumpForce : 0;
        }
        body.useGravity = !usingLadder && !onGround;
        if (usingLadder)
        {
            // Signed: OnTriggerStay reads it as climbing up or down.
            speed = input.y;
            body.velocity = Vector3.up * speed * ladderSpeed;
            return;
        }
        speed = Mathf.Clamp(input.magnitude, 0, 1);
        // Sprint beats crouch, which beats run; input longer than 1 is scaled back, so (1, 1), of
        // length 1.41, still moves at 4, not 5.66.
        var move = InputDirection * ((canSprint ? sprintSpeed : crouch ? crouchSpeed : runSpeed) / (input.magnitude > 1 ? input.magnitude : 1));
        if (rolling > 0)
        {
            rolling -= Time.deltaTime;
            // A roll lasts 0.5 s, 25 frames of 0.02, at 6: about 3 units forward, whatever the
            // input.
            move = transform.forward * rollSpeed;
        }
        // Only horizontal motion stops; rise is kept, so a blocked character still falls.
        if (stopMove || climbUp || stepUp || jumpOver || quickTurn180)
            move = Vector3.zero;
        body.velocity = new Vector3(move.x, rise, move.z);
    }

    // Each action plays out at once.
    protected void UpdateAnimator()
    {
        if (climbUp || stepUp || jumpOver || enterLadderBottom || enterLadderTop)
        {
            transform.position = matchTarget.position;
            // Only the ladder entries leave the character on the ladder; matchTarget must be set
            // for any of these flags.
            usingLadder = enterLadderBottom || enterLadderTop;
            climbUp = stepUp = jumpOver = enterLadderBottom = enterLadderTop = false;
        }
        // The top exit steps up and forward, onto what stands above.
        if (exitLadderTop)
            transform.position += transform.forward * actionDistance + Vector3.up * height;
        if (exitLadderBottom || exitLadderTop)
            usingLadder = exitLadderBottom = exitLadderTop = false;
    }

    protected void UpdateHUD()
    {
        if (hud != null)
            hud.stamina = currentStamina / startingStamina;
    }

    protected void RotateWithCamera()
    {
        // A quick turn holds the character for its turn time; then it faces the new way.
        if (quickTurn180 && (turning -= Time.deltaTime) > 0)
            return;
        if (aiming)
            transform.rotation = Quaternion.Euler(0, tpCamera.yaw, 0);
        else if (!actions && input.sqrMagnitude > 0.01f)
        {
            var direction = InputDirection;
            // DeltaAngle gives -180 to 180: facing 0 with input toward 170 gives 170, past 150,
            // but below speed 0.5 no quick turn starts.
            var yaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            // Turning more than 150 degrees while running starts a quick turn.
            if (!quickTurn180 && speed > 0.5f && Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.y, yaw)) > 150)
            {
                quickTurn180 = true;
                // 0.2 s is about 10 frames of 0.02 before the character faces the new way.
                turning = quickTurnTime;
                return;
            }
            transform.rotation = Quaternion.Euler(0, yaw, 0);
        }
        // Reached when aiming, with no input, or after a finished turn, so the flag clears.
        quickTurn180 = false;
    }

    protected void DebugMode()
    {
        if (debugMode)
            Debug.Log($"position {transform.position} speed {speed:0.00} stamina {currentStamina} onGround {onGround} crouch {crouch} " +
                $"aiming {aiming} canSprint {canSprint} actions {actions} usingLadder {usingLadder} camera {tpCamera.state} " +
                $"prompt {(hud != null && hud.showInteractiveText ? hud.message : "none")}");
    }

    protected void CheckAutoCrouch()
    {
        // The ray from knee to head height, 0.5 to 1.8, finds any solid thing lower than the head.
        autoCrouch = Solid(transform.position + Vector3.up * knee, Vector3.up, height - knee, out _);
    }

    protected GameObject CheckActionObject()
    {
        // Unlike the other probes this uses Raycast directly, so a trigger ahead counts too.
        if (onGround && !actions && Physics.Raycast(transform.position + Vector3.up * chest, transform.forward, out var hit, actionDistance))
            return hit.collider.gameObject;
        return null;
    }

    protected void StopMove()
    {
        stopMove = Solid(transform.position + Vector3.up * knee, transform.forward, stopMoveDistance, out _);
    }

    // The rise of the ground just ahead, over the stop distance.
    protected void SlopeLimit()
    {
        // Example: a 0.4 step 0.5 ahead is hit at 1.4, a rise of 0.4 over 0.5, 38.7 degrees: over
        // a limit of 30, not 45. It only sets stopMove, so it must follow StopMove, which assigns
        // it afresh.
        if (Solid(transform.position + transform.forward * stopMoveDistance + Vector3.up * height, Vector3.down, height, out var hit)
            && Mathf.Atan2(height - hit.distance, stopMoveDistance) * Mathf.Rad2Deg > slopeLimit)
            stopMove = true;
    }

    protected void Rolling()
    {
        // A roll under way counts among actions, so it can't restart until done.
        if (onGround && !actions)
            rolling = rollTime;
    }
}
