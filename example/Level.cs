/*
 * Builds a small test level in the stubbed engine and plays it from text lines. The constructor
 * first resets the engine's static world. It then adds ground, two walls, two slopes, a kinematic
 * platform moving between two stops, a checkpoint trigger and a layer 12 trigger around the play
 * space. Last come the player with its camera and controllers, and a post-processing volume whose
 * animation controller and the player controller refer to each other. Play sets the four input
 * actions from one line, runs the given number of frames and reports the resulting state as text.
 * The frame count carries across calls, so the reported time keeps growing for the life of the
 * level.
 */
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.VFX;

/// <summary>
/// The example level, built the way a scene holds it, with the fields set as the Inspector sets
/// them, and the input loop that plays it.
/// </summary>
public class Level
{
    /// <summary>
    /// Play writes these four actions, and Movement reads them through the references that Bind
    /// stores in its private fields.
    /// </summary>
    public readonly InputAction Move = new(), Look = new(), Jump = new(), Grab = new();
    public readonly GameObject Player, Camera;
    public readonly Rigidbody Body, Platform;
    public readonly MovmentController Movement;
    public readonly PlayerController PlayerController;
    public readonly Checkpoint Checkpoint;
    public readonly Wall Wall;
    public readonly FilmGrain Grain;
    public readonly LensDistortion Lens;
    public readonly Vignette Vignette;
    /// <summary>
    /// Counts every frame run over all Play calls; t is this times the fixed 0.02 s step, so 150
    /// frames report t=3.00.
    /// </summary>
    int frames;

    public Level()
    {
        // Every GameObject adds itself to the engine's static list, so this reset must come before
        // the first one. A new Level therefore drops any objects left by an earlier one.
        Engine.NewWorld();
        // The top face lies at y 0, since the centre is at -0.5 and the height is 1. It spans x
        // -12 to 12 and z -12 to 30.
        Box("Ground", new(0, -0.5f, 9), new(24, 1, 42));
        // The inner face of this wall lies at x 2, running along z 4 to 20 and up to y 10.
        Wall = Box("Wall", new(2.5f, 5, 12), new(1, 10, 16)).gameObject.AddComponent<Wall>();
        Wall.data = new WallData { CanRun = true, ResetsJump = true, Sticky = true };
        // This mirror of the wall at x -2.5 gets no Wall component, so the movement's default wall
        // behaviour applies to it.
        Box("Plain wall", new(-2.5f, 5, 12), new(1, 10, 16));
        // Both slopes meet the ground 4 from the middle and rise away from it.
        Box("Gentle slope", new(-5.46f, 0, 1), new(10, 1, 6), -20);
        Box("Steep slope", new(4.65f, 0, 1), new(16, 1, 6), 50);

        // Being kinematic, the physics step moves it only to MovePosition targets and derives its
        // velocity from that move, before it moves the player.
        Platform = Box("Moving platform", new(-6, -0.25f, -6), new(3, 0.5f, 3)).gameObject.AddComponent<Rigidbody>();
        Platform.isKinematic = true;
        var mover = Platform.gameObject.AddComponent<MovingPlatform>();
        mover.platform = Platform.gameObject;
        // The bottom stop is held 3 s and the top stop, 4 higher, is held 1 s.
        mover.stops = new List<Stop> { Stop(new(-6, -0.25f, -6), 3), Stop(new(-6, 3.75f, -6), 1) };

        var checkpointBox = Box("Checkpoint", new(0, 0, 26), new(2, 2, 2));
        // With the centre raised by 1, the box covers y 0 to 2 and z 25 to 27.
        checkpointBox.center = Vector3.up;
        // As a trigger it blocks nothing. The physics step sends OnTriggerEnter and OnTriggerExit
        // when a body's centre crosses it.
        checkpointBox.isTrigger = true;
        Checkpoint = checkpointBox.gameObject.AddComponent<Checkpoint>();
        Checkpoint.Inactive = new Color(1, 0, 0);
        Checkpoint.Active = new Color(0, 1, 0);
        Checkpoint.platformMaterial = new Material();
        Checkpoint.glowMaterial = new Material();
        // The renderers and the particle effect sit on their own objects, not under the checkpoint
        // box.
        Checkpoint.Platform = With<MeshRenderer>("Checkpoint platform");
        Checkpoint.GlowObject = With<MeshRenderer>("Checkpoint glow");
        Checkpoint.ParticlesVFX = With<VisualEffect>("Checkpoint particles");

        // This box covers x -20 to 20, y -3 to 17 and z -21 to 39, so a body's centre leaves it by
        // falling below y -3.
        var playableArea = Box("Playable area", new(0, 7, 9), new(40, 20, 60));
        playableArea.isTrigger = true;
        playableArea.gameObject.layer = 12;

        Player = new GameObject("Player");
        // The capsule is 2 high and centred, so its bottom rests on the ground's top face at y 0.
        Player.transform.position = new(0, 1, 0);
        Body = Player.AddComponent<Rigidbody>();
        Player.AddComponent<CapsuleCollider>();
        Camera = With<Camera>("Main Camera");
        // From here on, the camera's local position and rotation are read relative to the player.
        Camera.transform.parent = Player.transform;
        Movement = Player.AddComponent<MovmentController>();
        // This applies to any surface that has no Wall component of its own.
        Movement.defaultWallBehaviour = new WallData { CanStand = true, SlidingAngle = 40 };
        Movement.MovmentConfig = new MovmentConfig
        {
            LookSensitivity = 1, SprintSpeed = 10, WalkSpeed = 5, Acceleration = 40, AirborneAcceleration = 10,
            GroundedDrag = 2, AirDrag = 0.5f, SlidingDrag = 0.5f,
            JumpPower = 7, WallJumpPower = 8, WallJumpVelocityBoost = 0.2f, JumpCooldown = 0.2f, JumpPitty = 0.3f, AirJumps = 2,
            WallGrip = 0.8f, SlidingHeight = 1, StandingHeight = 2, AirborneHeight = 1.6f, ViewRollSpeed = 50, CrouchSpeed = 5,
        };
        // Bind writes into Movement, so these calls must follow its AddComponent.
        Bind("Movement", Move);
        Bind("Look", Look);
        Bind("Jump", Jump);
        Bind("GrabSlide", Grab);
        PlayerController = Player.AddComponent<PlayerController>();
        PlayerController.SpawnPoint = Player.transform.position;
        PlayerController.overlappingColliders = new List<Collider>();

        var effects = new GameObject("Post processing");
        var volume = effects.AddComponent<Volume>();
        volume.profile = new VolumeProfile();
        Grain = volume.profile.Add<FilmGrain>();
        Lens = volume.profile.Add<LensDistortion>();
        Vignette = volume.profile.Add<Vignette>();
        var animation = effects.AddComponent<AnimationController>();
        animation.PostProcessingVolume = volume;
        animation.playerController = PlayerController;
        PlayerController.animationController = animation;
    }

    /// <summary>
    /// Plays one line, FRAMES MOVE_X MOVE_Y LOOK_X LOOK_Y JUMP GRAB, and returns the state after it.
    /// </summary>
    public string Play(string line)
    {
        // The invariant culture makes "0.2" parse the same in every locale, and repeated spaces
        // are skipped. Fewer than seven numbers throws. A fractional frame count such as 2.5 runs
        // 3 frames.
        float[] values = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
        Move.SetValue(new Vector2(values[1], values[2]));
        Look.SetValue(new Vector2(values[3], values[4]));
        // Only exactly 1 presses. The stub action fires only on a change, so grab held over
        // several lines starts once.
        if (values[6] == 1) Grab.Press();
        else Grab.Release();
        // Jump is pressed at the line's first frame only.
        if (values[5] == 1) Jump.Press();
        // The local frame counts this line's frames, while the frames field keeps the running
        // total.
        for (int frame = 0; frame < values[0]; frame++, frames++)
        {
            Engine.RunFrame();
            // Releasing after the first frame makes a jump last one frame. With a frame count of 0
            // the loop never runs, so jump stays pressed into the next line.
            Jump.Release();
        }
        // Pitch and roll come from the camera's rotation relative to the player, and yaw from the
        // player's own rotation.
        Vector3 view = Camera.transform.localRotation.eulerAngles;
        Color colour = Checkpoint.Platform.GetComponent<MeshRenderer>().material.color;
        return FormattableString.Invariant(
            $"t={frames * Time.deltaTime:0.00} pos={Text(Body.position)} vel={Text(Body.velocity)} grounded={Movement.Grounded} wallrunning={Movement.WallRunning} sliding={Movement.GrabSliding} height={Player.GetComponent<CapsuleCollider>().height:0.00} yaw={Signed(Player.transform.rotation.eulerAngles.y):0.00} pitch={Signed(view.x):0.00} roll={Signed(view.z):0.00} spawn={Text(PlayerController.SpawnPoint)} checkpoint=({colour.r:0.00}, {colour.g:0.00}, {colour.b:0.00}) grain={Grain.intensity.value:0.00} platform={Text(Platform.position)}");
    }

    static string Text(Vector3 v) => FormattableString.Invariant($"({v.x:0.00}, {v.y:0.00}, {v.z:0.00})");

    // Angles read from -180 to 180, so a small turn either way stays small.
    static float Signed(float degrees) => degrees > 180 ? degrees - 360 : degrees;

    /// <summary>
    /// The box is turned only about z, so a roll of -20 tilts it 20 degrees the other way from a
    /// roll of 20.
    /// </summary>
    static BoxCollider Box(string name, Vector3 position, Vector3 size, float roll = 0)
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.transform.position = position;
        box.transform.rotation = Quaternion.Euler(0, 0, roll);
        box.size = size;
        return box;
    }

    static GameObject With<T>(string name) where T : Component, new()
    {
        var shown = new GameObject(name);
        shown.AddComponent<T>();
        return shown;
    }

    /// <summary>
    /// Each stop gets its own marker object, and all stops share a travel speed of 2.
    /// </summary>
    static Stop Stop(Vector3 position, float stopTime)
    {
        var point = new GameObject("Stop").transform;
        point.position = position;
        return new Stop { transform = point, travelSpeed = 2, targetTime = 0.05f, stopTime = stopTime };
    }

    // The input fields are private and serialized, so they are set by name as the scene loader does.
    void Bind(string field, InputAction action) =>
        typeof(MovmentController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Movement, new InputActionReference { action = action });
}
