/*
 * Drives the example scene with Example.Run and checks the character, camera and HUD after batches
 * of frames. xUnit makes a new instance for each test, so the field initializer's Example.Build
 * resets the shared scene and gives every test a fresh one. Output redirects the console so that
 * warnings and debug lines can be matched.
 */
using System;
using System.IO;
using Invector.CharacterController;
using UnityEngine;
using Xunit;

// One class, so that its tests, sharing the engine's statics, run one at a time.
public class ControllerTests
{
    ThirdPersonController character = Example.Build();

    Vector3 Position => character.transform.position;

    static void Run(string line) => Example.Run(line);

    static string Output(string line)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Run(line);
        return output.ToString();
    }

    [Fact]
    public void InstanceFindsTheScenesController()
    {
        Assert.Same(character, ThirdPersonController.instance);
        // A second Build resets the scene, so instance must follow the newer controller.
        Assert.Same(Example.Build(), ThirdPersonController.instance);
        Scene.Reset();
        Assert.Null(ThirdPersonController.instance);
    }

    [Fact]
    public void SetsItselfUpAndRunsEachFrame()
    {
        Run("1");
        Assert.Equal((character.transform, 1f, "Default"), (character.tpCamera.target, character.hud.stamina, character.tpCamera.state));
    }

    [Fact]
    public void MovesRelativeToTheCameraWithEachInputType()
    {
        Run("1");
        character.tpCamera.yaw = 90;
        // At yaw 90, Vertical points along +x; ten frames at 4 × 0.02 reach at most 0.8.
        Run("10 Vertical=1");
        Assert.InRange(Position.x, 0.5f, 1f);
        character.inputType = InputType.Mobile;
        Run("2 Horizontal=0.5");
        var mobile = character.speed;
        character.inputType = InputType.Controler;
        Run("2 LeftAnalogVertical=0.2");
        var deadZone = character.speed;
        Run("2 LeftAnalogVertical=0.625");
        var rescaled = character.speed;
        character.lockPlayer = true;
        Run("2 LeftAnalogVertical=1");
        Assert.Equal((0.5f, 0f, 0.5f, 0f), (mobile, deadZone, rescaled, character.speed));
    }

    [Fact]
    public void CameraTurnsZoomsAndKeepsAKnownState()
    {
        // Yaw 2 × 3 = 6; pitch 0 + 300 clamps to 70; distance 3 − 0.5 = 2.5.
        Run("1 Mouse_X=2 Mouse_Y=-100 Mouse_ScrollWheel=0.5");
        var camera = character.tpCamera;
        Assert.Equal((6f, 70f, 2.5f), (camera.yaw, camera.pitch, camera.states["Default"].distance));
        Run("10 Mouse_ScrollWheel=1");
        character.inputType = InputType.Controler;
        Run("1 RightAnalogHorizontal=1");
        camera.ChangeState("Unknown", true);
        Assert.Equal((1f, 9f, "Default"), (camera.states["Default"].distance, camera.yaw, camera.state));
    }

    [Fact]
    public void SprintDrainsStaminaAndItRefills()
    {
        Run("10 Vertical=1 RB");
        // Expected: 5 stamina drained over ten sprinting frames, then 3 regained over three frames
        // without RB.
        Assert.Equal((true, 95f, 0.955f), (character.canSprint, character.currentStamina, character.hud.stamina));
        Run("3 Vertical=1");
        Assert.Equal((false, 98f), (character.canSprint, character.currentStamina));
    }

    [Fact]
    public void CrouchesByToggleByHoldAndUnderALowCeiling()
    {
        Run("1 Y");
        Assert.True(character.crouch);
        character.pressToCrouch = true;
        Run("1");
        Assert.False(character.crouch);
        // The ceiling spans y 1.3 to 1.7, below the head height of 1.8, so the upward probe from
        // 0.5 meets it.
        Example.Box("Ceiling", new Vector3(0, 1.5f, 0), new Vector3(2, 0.4f, 2));
        Run("3");
        Assert.Equal("Crouch", character.tpCamera.state);
    }

    [Fact]
    public void JumpsAndLandsAgain()
    {
        Run("12 X");
        Assert.True(Position.y > 0.5f);
        // Flight at 5 up under 9.81 lasts about 1.02 s; 60 frames give 1.2 s to land.
        Run("60");
        Assert.Equal((true, false, 0f), (character.onGround, character.jump, Position.y));
    }

    [Fact]
    public void AimFacesTheCameraEndsSprintAndIsRefusedWhileCrouched()
    {
        Run("2 Vertical=1 RB");
        character.tpCamera.yaw = 90;
        Run("2 Vertical=1 RB LB");
        Assert.Equal((true, false, "Aim"), (character.aiming, character.canSprint, character.tpCamera.state));
        // Aiming turns the character to the camera's yaw of 90, so forward points along +x.
        Assert.Equal(1f, character.transform.forward.x, 3);
        Run("1 Y");
        // The Y frame released LB, so this frame counts as a fresh press.
        Run("1 LB");
        Assert.False(character.aiming);
    }

    [Fact]
    public void RollsForward()
    {
        Run("30 B");
        // 25 rolling frames at 6 × 0.02 give 3, inside the range.
        Assert.InRange(Position.z, 2.5f, 3.5f);
    }

    [Fact]
    public void ClimbsUpOntoTheTriggersTarget()
    {
        Run("50 Vertical=1");
        // The walk stops within 0.5 of the box face at z 4, and the chest probe reaches the box
        // within 1, which shows the prompt.
        Assert.Equal((true, "Press A to climb up"), (Position.z < 3.6f, character.hud.message));
        character.testtip = false;
        MonoBehaviour.FindObjectOfType<TriggerAction>().autoAction = true;
        Run("1");
        Run("2 A");
        Assert.Equal((new Vector3(0, 1.5f, 5), false), (Position, character.testtip));
        // Standing on the box at y 1.5, the chest probe at 2.8 meets this box at distance 0.5.
        Example.Box("StepUp", new Vector3(0, 2.5f, 6), new Vector3(2, 1, 1));
        Assert.Contains("Warning: Missing TriggerAction", Output("1"));
    }

    [Fact]
    public void ClimbsTheLadderAndLeavesAtTheBottomAndTheTop()
    {
        // Spanning z 0.8 to 1.8, the ladder box meets the chest probe from the origin at 0.8; its
        // target is a new transform at the origin.
        Example.Box("EnterLadderBottom", new Vector3(0, 1.5f, 1.3f), new Vector3(2, 3, 1))
            .AddComponent<TriggerAction>().target = new GameObject("Foot").transform;
        Example.Box("ExitLadderBottom", new Vector3(0, 0.5f, 0), new Vector3(2, 1, 2), true);
        Example.Box("ExitLadderTop", new Vector3(0, 4.5f, 0), new Vector3(2, 1, 2), true);
        Run("2 A");
        Run("10 Vertical=1");
        Run("3 Vertical=-1");
        Assert.False(character.usingLadder);
        Run("30 Vertical=1");
        Run("2 A");
        Run("60 Vertical=1");
        Run("60");
        // y 3 is the ladder box's top face.
        Assert.Equal((false, 3f), (character.usingLadder, Position.y));
    }

    [Fact]
    public void StopsBeforeASteepStepAsBeforeTheBox()
    {
        character.slopeLimit = 30;
        // The step spans y 0 to 0.4 and z 2 to 3; its 38.7-degree rise over 0.5 passes the limit
        // of 30, so the walk stops about 0.5 before z 2.
        Example.Box("Step", new Vector3(0, 0.2f, 2.5f), new Vector3(4, 0.4f, 1));
        Run("40 Vertical=1");
        Assert.InRange(Position.z, 1.4f, 2f);
    }

    [Fact]
    public void EscapeQuits()
    {
        Run("1 Escape");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void DebugModeLogsTheStateEachFrame()
    {
        Assert.StartsWith("position (0.00, 0.00, 0.00) speed 0.00 stamina 100 onGround True", Output("1"));
    }
}
