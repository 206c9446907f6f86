// The start, doing the host's part: it lays out a scene and runs the frames that standard input asks.
using System;
using System.Globalization;
using System.Linq;
using Invector.CharacterController;
using UnityEngine;

// Enum.Parse throws on an unknown scheme name; with no argument the keyboard is used.
Example.Build(args.Length > 0 ? Enum.Parse<InputType>(args[0]) : InputType.KeyBoard);
// Blank lines are skipped, since Run would fail with no frame count to read.
for (string line; !Application.quitRequested && (line = Console.ReadLine()) != null;)
    if (line.Trim() != "")
        Example.Run(line);

public static class Example
{
    /// <summary>
    /// Resetting first discards anything an earlier call built.
    /// </summary>
    public static ThirdPersonController Build(InputType inputType = InputType.KeyBoard)
    {
        Scene.Reset();
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
        new GameObject("Camera").AddComponent<TPCamera>();
        new GameObject("HUD").AddComponent<HUDController>();
        // A solid box spanning y 0 to 1.5 and z 4 to 6; its target sits on its top face.
        var trigger = Box("ClimbUp", new Vector3(0, 0.75f, 5), new Vector3(2, 1.5f, 2)).AddComponent<TriggerAction>();
        trigger.message = "Press A to climb up";
        trigger.target = new GameObject("Box top").transform;
        trigger.target.position = new Vector3(0, 1.5f, 5);
        var character = new GameObject("Character").AddComponent<ThirdPersonController>();
        var capsule = character.GetComponent<CapsuleCollider>();
        // The box then runs from y 0 to 1.8, with the feet at the object's position.
        capsule.center = new Vector3(0, 0.9f, 0);
        capsule.size = new Vector3(0.5f, 1.8f, 0.5f);
        character.testtip = true;
        character.debugMode = true;
        character.inputType = inputType;
        return character;
    }

    public static GameObject Box(string tag, Vector3 position, Vector3 size, bool isTrigger = false)
    {
        // The name doubles as the tag, which says what action the box stands for.
        var box = new GameObject(tag) { tag = tag };
        box.transform.position = position;
        var collider = box.AddComponent<BoxCollider>();
        (collider.size, collider.isTrigger) = (size, isTrigger);
        return box;
    }

    // FRAMES TOKEN...: that many frames holding each token, an axis (Name=value) or a button or key.
    public static void Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // "Mouse_X=2 RB" gives Mouse X at 2 and RB at 1; the invariant culture keeps the decimal
        // point a dot, and a repeated token makes ToDictionary throw.
        Input.held = words.Skip(1).Select(w => w.Replace('_', ' ').Split('='))
            .ToDictionary(p => p[0], p => p.Length > 1 ? float.Parse(p[1], CultureInfo.InvariantCulture) : 1);
        // A count of zero or less runs no frame but still replaces the held input.
        for (var i = int.Parse(words[0]); i > 0 && !Application.quitRequested; i--)
            Scene.Frame();
    }
}
