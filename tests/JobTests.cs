/*
 * Plays a fresh Level through text lines in the same format the program reads, then checks the
 * player's position, velocity, movement flags, camera angles, platform, checkpoint and post
 * effects. Each test feeds lines with the Feed helpers and waits with Wait lines. Jump measures
 * the velocity change of a single jump frame, and OnWall sets the player against the right wall.
 * Tests run one at a time because constructing a Level resets the engine's shared static world.
 */
using UnityEngine;
using UnityEngine.VFX;
using Xunit;

// The engine's world is static, so the tests run one at a time, each on a fresh level.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of shared/JOBS.md, played as the start plays it, and beside it the rules it rests on.
public class JobTests
{
    /// <summary>
    /// Constructing the Level resets the world, so each call starts from the initial state.
    /// </summary>
    static Level Feed(params string[] lines) => Feed(new Level(), lines);

    static Level Feed(Level level, params string[] lines)
    {
        foreach (string line in lines) level.Play(line);
        return level;
    }

    /// <summary>
    /// A line with no input at all also releases grab, so waiting always ends a slide.
    /// </summary>
    static string Wait(int frames) => $"{frames} 0 0 0 0 0 0";

    // The velocity change of a line that presses jump.
    static Vector3 Jump(Level level)
    {
        // The change spans one whole frame, so it includes that frame's gravity of about -0.2. A
        // refused jump in the air therefore shows a negative y.
        Vector3 before = level.Body.velocity;
        level.Play("1 0 0 0 0 1 0");
        return level.Body.velocity - before;
    }

    // Sprints into the corridor, steps against the wall on the right and jumps onto it.
    static Level OnWall(Level level, string side = "1") => Feed(level, "40 0 1 0 0 0 0", $"15 {side} 1 0 0 0 0", $"1 {side} 1 0 0 1 0", $"10 {side} 1 0 0 0 0");

    static Color Colour(GameObject shown) => shown.GetComponent<MeshRenderer>().material.color;

    [Fact]
    public void Job1_RunsForwardAtSprintSpeedOtherWaysAtWalkSpeedAndRests()
    {
        // After 40 frames (0.8 s) of forward input the player should be near SprintSpeed 10.
        var level = Feed("40 0 1 0 0 0 0");
        Assert.InRange(level.Body.velocity.z, 9, 10);
        // Walking backward is capped at WalkSpeed 5, so z settles between -5 and -4.5.
        Assert.InRange(Feed(level, "40 0 -1 0 0 0 0").Body.velocity.z, -5, -4.5f);
        Assert.InRange(Feed(level, "25 1 0 0 0 0 0").Body.velocity.x, 4.5f, 5);
        // After 30 idle frames the position serves as a reference. It must not change over 20 more
        // frames, within the 1e-5 tolerance of the stub's ==.
        Vector3 rest = Feed(level, Wait(30)).Body.position;
        Feed(level, Wait(20));
        Assert.True(level.Body.velocity == Vector3.zero && level.Body.position == rest);
    }

    [Fact]
    public void Job2_LookTurnsAndTiltsAndTheCameraRollsTowardTheWall()
    {
        // One unit of look per frame at LookSensitivity 1 gives 30 degrees of yaw after 30 frames
        // and 20 degrees of pitch after 20.
        var level = Feed("30 0 0 1 0 0 0", "20 0 0 0 1 0 0");
        Assert.Equal(30, level.Player.transform.rotation.eulerAngles.y, 0.01);
        Assert.Equal(20, level.Camera.transform.localRotation.eulerAngles.x, 0.01);
        level = OnWall(new Level());
        // Against the wall on the right, the camera rolls between 9 and 10 degrees.
        Assert.InRange(level.Camera.transform.localRotation.eulerAngles.z, 9, 10);
        // Stepping left for 3 frames leaves the wall, and after 20 idle frames the roll is back to
        // 0.
        Feed(level, "3 -1 0 0 0 0 0", Wait(20));
        Assert.Equal(0, level.Camera.transform.localRotation.eulerAngles.z, 0.01);
    }

    [Fact]
    public void Job3_JumpsOnTheGroundAndInTheAirButNotInCooldownOrWithoutChargesTillLanding()
    {
        var level = Feed(Wait(30));
        // JumpPower 7, less about a frame of gravity (9.81 × 0.02), lands between 6 and 7.
        Assert.InRange(Jump(level).y, 6, 7);
        // Five waits plus the jump frame is 0.12 s, still inside JumpCooldown 0.2 s, so this jump
        // is refused.
        Assert.True(Jump(Feed(level, Wait(5))).y < 0);
        // These two jumps spend both AirJumps, so the next one, eleven frames later, is refused.
        Assert.True(Jump(Feed(level, Wait(10))).y > 6);
        Assert.True(Jump(Feed(level, Wait(11))).y > 6);
        Assert.True(Jump(Feed(level, Wait(11))).y < 0);
        // Landing within 150 frames restores the charges.
        Assert.True(Feed(level, Wait(150)).Movement.Grounded);
        Assert.True(Jump(level).y > 6);
    }

    [Fact]
    public void Job4_TheWallHoldsThePlayerRefillsChargesAndAJumpPushesOff()
    {
        // Spends every charge in the air before drifting onto the wall.
        var level = Feed("40 0 1 0 0 0 0", Wait(20), "1 0 0 0 0 1 0", "35 0.2 0 0 0 0 0", "1 0.2 0 0 0 1 0",
            "35 0.2 0 0 0 0 0", "1 0.2 0 0 0 1 0", "10 1 0 0 0 0 0");
        // The three jumps leave no air charges, yet the player still holds onto the wall.
        Assert.True(level.Movement.WallRunning);
        float rising = level.Body.velocity.y;
        // Free fall would lose 9.81 × 0.1 ≈ 0.98 of vertical speed in 5 frames, so losing less
        // than 0.6 shows the wall grip.
        Assert.True(Feed(level, Wait(5)).Body.velocity.y - rising > -0.6f);
        // Sticky holds the player against a gentle push away from the wall.
        Assert.True(Feed(level, "30 -0.05 0 0 0 0 0").Movement.WallRunning);
        Vector3 push = Jump(level);
        // The wall is on the +x side, so the push-off drives x negative while y rises.
        Assert.True(push.y > 2 && push.x < -5);
    }

    [Fact]
    public void Job4_AWallJumpWorksWithinJumpPittyAfterLeavingTheWallAndNotAfter()
    {
        // Three frames of stepping left take 0.06 s, well within JumpPitty 0.3 s.
        var level = Feed(OnWall(new Level()), "3 -1 0 0 0 0 0");
        Assert.False(level.Movement.WallRunning);
        Assert.True(Jump(level).x < -5);
        // Twenty more frames make about 0.46 s off the wall, so this becomes an ordinary air jump
        // that goes up with little sideways push.
        Vector3 late = Jump(Feed(OnWall(new Level()), "3 -1 0 0 0 0 0", Wait(20)));
        Assert.True(late.y > 6 && late.x > -1);
    }

    [Fact]
    public void Job4_WallsWithoutCanRunAreNotRunOn()
    {
        // A side of -1 drives toward the plain wall, whose face is at x -2. Its centre stops at
        // -1.5, one radius away.
        var level = OnWall(new Level(), "-1");
        Assert.True(level.Body.position.x < -1.49f && !level.Movement.WallRunning);
        level = new Level();
        level.Wall.data.CanRun = false;
        // The right wall's face is at x 2, so a centre past 1.49 is touching it, yet the player
        // does not run along it.
        Assert.True(OnWall(level).Body.position.x > 1.49f && !level.Movement.WallRunning);
    }

    [Fact]
    public void Job5_GrabLowersAndSlidesAndReleaseStandsBackUp()
    {
        // The player sprints first, then holds forward and grab together.
        var level = Feed("40 0 1 0 0 0 0", "30 0 1 0 0 0 1");
        Assert.True(level.Movement.GrabSliding);
        // The collider drops to SlidingHeight 1 and the camera's local height to 0.
        Assert.Equal(1, level.Player.GetComponent<CapsuleCollider>().height);
        Assert.Equal(0, level.Camera.transform.localPosition.y, 0.01);
        // SlidingDrag alone slows it; the held input does not push.
        Assert.Equal(9.52f * MathF.Pow(1 - 0.02f * 0.5f, 30), level.Body.velocity.z, 0.1);
        // Wait lines release grab, so the collider returns to StandingHeight 2 and the camera to
        // 0.5.
        Feed(level, Wait(30));
        Assert.False(level.Movement.GrabSliding);
        Assert.Equal(2, level.Player.GetComponent<CapsuleCollider>().height);
        Assert.Equal(0.5f, level.Camera.transform.localPosition.y, 0.01);
    }

    [Fact]
    public void Job5_GrabOnAWallBrakesWithADragOfTen()
    {
        // Assuming a wall drag of 10, each frame keeps 1 - 0.02 × 10 = 0.8 of the speed. From at
        // most 9.9, that gives 9.9 × 0.8^10 ≈ 1.06, plus a tolerance of 0.1.
        var level = Feed(OnWall(new Level()), "10 1 1 0 0 0 1");
        Assert.True(level.Movement.WallRunning);
        Assert.InRange(level.Body.velocity.z, 0, 9.9f * MathF.Pow(0.8f, 10) + 0.1f);
    }

    [Fact]
    public void Job6_AGentleSlopeIsGroundToStandOnAndASteepOneIsNot()
    {
        // Sixty frames of walking left reach the gentle slope on the -x side.
        var level = Feed("60 -1 0 0 0 0 0", Wait(50));
        Vector3 standing = level.Body.position;
        Feed(level, Wait(50));
        // Standing above y 1.5 means the player is on the slope and not on flat ground. An
        // unchanged position means it does not slide.
        Assert.True(level.Movement.Grounded && standing.y > 1.5f && level.Body.position == standing);
        // Turned round, a step down the slope follows it instead of lifting off.
        Feed(level, "180 0 0 1 0 0 0", "5 -1 0 0 0 0 0");
        // The 180 frames turn the player by 180 degrees, so the step now goes down the slope.
        Assert.True(level.Movement.Grounded && level.Body.velocity.y < -1);

        // The player runs right and jumps twice to get onto the steep slope on the +x side.
        level = Feed("30 1 0 0 0 0 0", "1 1 0 0 0 1 0", "20 1 0 0 0 0 0", "1 1 0 0 0 1 0", "20 1 0 0 0 0 0", Wait(30));
        Vector3 onSlope = level.Body.position;
        Feed(level, Wait(20));
        // The player never counts as grounded there and slips down and back toward the middle.
        Assert.True(onSlope.x > 6 && !level.Movement.Grounded);
        Assert.True(level.Body.position.x < onSlope.x && level.Body.position.y < onSlope.y);
    }

    [Fact]
    public void Job7_ThePlatformLoopsItsStopsAndLiftsThePlayer()
    {
        // Walking back and left for 60 frames reaches the platform at x -6, z -6. After 85 waits
        // it still sits at the bottom stop.
        var level = Feed("60 -1 -1 0 0 0 0", Wait(85));
        Assert.Equal(-0.25f, level.Platform.position.y, 0.01);
        // Sixty frames later the platform rises at travel speed.
        Assert.True(Feed(level, Wait(60)).Platform.velocity.y > 1);
        Assert.True(level.Movement.EnviromentVelocity == level.Platform.velocity);
        Feed(level, Wait(70));
        Assert.Equal(3.75f, level.Platform.position.y, 0.01);
        // The platform's top is at 3.75 + 0.25 = 4, and half of the 2-high capsule puts the centre
        // at 5.
        Assert.Equal(5, level.Body.position.y, 0.05);
        // Thirty frames are 0.6 s, within the top stop's 1 s hold.
        Assert.Equal(3.75f, Feed(level, Wait(30)).Platform.position.y, 0.01);
        Assert.Equal(-0.25f, Feed(level, Wait(150)).Platform.position.y, 0.01);
    }

    [Fact]
    public void Job8_ThePlayerActivatesACheckpointAndMovesTheSpawnAboveIt()
    {
        // One frame runs Start, which shows the checkpoint as inactive red.
        var level = Feed(Wait(1));
        var particles = level.Checkpoint.ParticlesVFX.GetComponent<VisualEffect>();
        Assert.Equal(new Color(1, 0, 0), Colour(level.Checkpoint.Platform));
        Assert.Equal(new Vector4(1, 0, 0, 1), particles.GetVector4("Color"));
        // Sprinting for 140 frames carries the player's centre into the trigger, which spans z 25
        // to 27.
        Feed(level, "140 0 1 0 0 0 0");
        Assert.Equal(new Color(0, 1, 0), Colour(level.Checkpoint.Platform));
        Assert.Equal(new Color(0, 1, 0), Colour(level.Checkpoint.GlowObject));
        Assert.Equal(new Vector4(0, 1, 0, 1), particles.GetVector4("Color"));
        Assert.True(level.PlayerController.SpawnPoint == new Vector3(0, 1.2f, 26));
    }

    [Fact]
    public void Job8_ACheckpointIgnoresABodyNotNamedPlayer()
    {
        var level = Feed(Wait(1));
        // This kinematic body sits inside the checkpoint trigger, so the next physics step reports
        // it to the checkpoint. The colour must still stay red.
        var crate = new GameObject("Crate");
        crate.transform.position = new Vector3(0, 1, 26);
        crate.AddComponent<Rigidbody>().isKinematic = true;
        crate.AddComponent<CapsuleCollider>();
        Feed(level, Wait(1));
        Assert.Equal(new Color(1, 0, 0), Colour(level.Checkpoint.Platform));
    }

    [Fact]
    public void Job9_FallingOutPlaysTheDeathEffectThenRespawnsAtRestWithTheEffectReset()
    {
        // Walking backward at 5 for 2.8 s covers 14, past the ground's edge at z -12.
        var level = Feed("140 0 -1 0 0 0 0");
        // The loop waits for the film grain to start, for at most 200 frames.
        for (int frame = 0; frame < 200 && level.Grain.intensity.value == 0; frame++) level.Play(Wait(1));
        Feed(level, Wait(44));
        // Below y -3 the centre has left the playable area.
        Assert.True(level.Body.position.y < -3);
        Assert.True(level.Grain.intensity.value > 1.5f && level.Lens.intensity.value < -0.5f && level.Vignette.intensity.value > 0);
        // Checked at the respawn's own frame, before the ground can stop the fall.
        for (int frame = 0; frame < 8 && level.Body.position.y < 0; frame++) level.Play(Wait(1));
        // The respawn lands on the start point and clears the velocity.
        Assert.True(level.Body.position == new Vector3(0, 1, 0) && level.Body.velocity == Vector3.zero);
        // These values are the volume components' starting values: grain 0, lens 0, scale 1 and
        // vignette 0.
        Assert.Equal((0, 0, 1, 0), (level.Grain.intensity.value, level.Lens.intensity.value, level.Lens.scale.value, level.Vignette.intensity.value));
    }

    [Fact]
    public void Job9_LeavingATriggerOffLayer12InsideThePlayableAreaKillsNobody()
    {
        // Sprinting through the checkpoint means entering and then leaving a trigger that is not
        // on layer 12.
        var level = Feed("150 0 1 0 0 0 0", Wait(100));
        // Only one trigger remains overlapped.
        Assert.Single(level.PlayerController.overlappingColliders);
        // The player stands past z 27, beyond the checkpoint box, without any death effect.
        Assert.True(level.Grain.intensity.value == 0 && level.Movement.Grounded && level.Body.position.z > 27);
    }
}
