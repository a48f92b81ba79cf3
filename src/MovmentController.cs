/*
 * Drives a first-person rigidbody character through walking, sprinting, jumps, wall running, wall
 * jumps, crouch-sliding and camera look. Input callbacks set flags and timers or add jump
 * impulses. Each physics step refreshes state from sphere casts, adds wall, slope and movement
 * forces, then applies drag, while Update turns the body and camera. The casts share wallNormal,
 * currentWall and EnviromentVelocity, which keep the values of the latest cast that hit something.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public struct MovmentConfig
{
    [Header("Mouse Settings")] public float LookSensitivity;
    [Header("Player Speed")] public float SprintSpeed;
    public float WalkSpeed;
    public float Acceleration;
    public float AirborneAcceleration;
    [Header("Player Drag")] public float GroundedDrag;
    public float AirDrag;
    public float SlidingDrag;
    [Header("Jump")] public float JumpPower;
    public float WallJumpPower;
    public float WallJumpVelocityBoost;
    public float JumpCooldown;
    /// <summary>
    /// Seconds after leaving a wall during which a jump still counts as a wall jump.
    /// </summary>
    public float JumpPitty;
    /// <summary>
    /// Jumps available, refilled every physics step while grounded; ground jumps also spend one.
    /// </summary>
    public int AirJumps;
    [Header("Wall Running")] public float WallGrip;
    public float FlatThreshold;
    [Header("Player Heights")] public float SlidingHeight;
    public float StandingHeight;
    public float AirborneHeight;
    [Header("Animation Configs")] public float ViewRollSpeed;
    public float CrouchSpeed;
}

public class MovmentController : MonoBehaviour
{
    public WallData defaultWallBehaviour;
    [Space(10),Header("Inputs"),SerializeField] private InputActionReference Movement,Look,Jump,GrabSlide;
    [Space(10), Header("Player Movment Configuration")] public MovmentConfig MovmentConfig;
    [Space(10), Header("Debug Info"), SerializeField] private bool drawDebugInfo;
    public bool Grounded = true;
    public bool WallRunning = false;
    public bool GrabSliding;
    /// <summary>
    /// Velocity of the rigidbody under or beside the player, which drag slows toward; it is zero
    /// when the surface has none.
    /// </summary>
    public Vector3 EnviromentVelocity;
    
    // Other Variables

    private Rigidbody playerRB;
    private CapsuleCollider playerCollider; 
    private GameObject playerCamera;
    private Vector2 input;
    private float currentRoll;
    private float targetRoll;
    private float currentHeight = 0;
    private float targetHeight;
    private Vector3 wallNormal;
    private WallData currentWall;
    private float jumpTimer;
    private int jumpCounter;
    private float pittyTimer;
    private float drag;

    
    /// <summary>
    /// Bound to both started and canceled of the slide action. Holding it lowers the target height
    /// and zeroes the input target velocity, and releasing it restores standing height.
    /// </summary>
    private void GrabSlideHandler(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            targetHeight = MovmentConfig.SlidingHeight;
            GrabSliding = true;
        }
        if (context.canceled)
        {
            targetHeight = MovmentConfig.StandingHeight;
            GrabSliding = false;
        }
    }
    
    private void JumpHandler(InputAction.CallbackContext context)
    {
        if(jumpCounter > 0 && jumpTimer < 0)
        {
            --jumpCounter;
            jumpTimer = MovmentConfig.JumpCooldown;

            // A wall jump happens while running a runnable wall, or while airborne within the
            // JumpPitty window after leaving one, using the last stored wall normal.
            if ((WallRunning && currentWall.CanRun)|| ((pittyTimer > 0) && !Grounded))
            {
                Vector3 turnAxis = (Vector3.Cross(transform.up, wallNormal));
                turnAxis = Mathf.Sign(Vector3.Dot(transform.forward, turnAxis)) * turnAxis;
                playerRB.AddForce(wallNormal * Mathf.Max(0, Vector3.Dot(wallNormal, EnviromentVelocity)),ForceMode.VelocityChange); // Enviroment force
                // The direction is up + 2 × normal: for a wall normal of (1,0,0) this is about
                // (0.89, 0.45, 0), mostly away from the wall.
                playerRB.AddForce((transform.up + 2 * wallNormal).normalized * MovmentConfig.WallJumpPower,ForceMode.VelocityChange); // Jump force
                playerRB.AddForce(Vector3.Project(playerRB.velocity * MovmentConfig.WallJumpVelocityBoost, turnAxis), ForceMode.VelocityChange); // Speed Boost
            }
            else
            {
                Vector3 jumpDir = transform.up;
                // Downward velocity is cancelled first, so falling at 3 m/s still gives a full
                // JumpPower jump.
                playerRB.AddForce(jumpDir.normalized * MovmentConfig.JumpPower - (Mathf.Min(playerRB.velocity.y, 0)) * Vector3.up, ForceMode.VelocityChange);
            }
        }
    }

    private void Start()
    {
        playerRB = GetComponent<Rigidbody>();
        playerCollider = playerRB.GetComponent<CapsuleCollider>();
        playerCamera = Camera.main.gameObject;
        targetHeight = MovmentConfig.StandingHeight;
        Movement.action.Enable();
        Look.action.Enable();
        Jump.action.Enable();
        GrabSlide.action.Enable();
        Jump.action.started += JumpHandler;
        GrabSlide.action.started += GrabSlideHandler;
        GrabSlide.action.canceled += GrabSlideHandler;
        Cursor.lockState = CursorLockMode.Locked;
    }

    private bool checkWall(Vector3 castDirection)
    {
        RaycastHit raycastHit;
        if(Physics.SphereCast(transform.position, 0.49f, castDirection, out raycastHit, 0.1f))
        {
            // Surfaces facing downward, such as undersides, never count as walls.
            if (Vector3.Dot(raycastHit.normal, Vector3.up) < 0) return false;
            wallNormal = raycastHit.normal;
            Wall componentWall = raycastHit.transform.GetComponent<Wall>();
            if (componentWall) currentWall = componentWall.data;
            else
            {
                currentWall = defaultWallBehaviour;
            }
            Rigidbody box = raycastHit.transform.GetComponent<Rigidbody>();
            if (box) EnviromentVelocity = box.velocity;
            else EnviromentVelocity = Vector3.zero;
            return true;
        }
        return false;
    }

    private bool checkWalls()
    {
        // Wall casts only run in the air, in the order right, left, back, and the first hit wins.
        if (Grounded) return false;
        if (checkWall(transform.right)) return true;
        if (checkWall(-transform.right)) return true;
        if (checkWall(-transform.forward)) return true;
        return false;
    }
    private bool checkGround()
    {
        RaycastHit raycastHit;
        if(Physics.SphereCast(transform.position, 0.5f, -transform.up, out raycastHit, 0.75f))
        {
            Wall componentWall = raycastHit.transform.GetComponent<Wall>();
            wallNormal = raycastHit.normal;
            if (componentWall) currentWall = componentWall.data;
            else
            {
                currentWall = defaultWallBehaviour;
            }
            Rigidbody box = raycastHit.transform.GetComponent<Rigidbody>();

            if (box) EnviromentVelocity = box.velocity;
            else EnviromentVelocity = Vector3.zero;
            // The surface is standable only if it allows standing and is flatter than
            // SlidingAngle: with 45, a 30° slope counts as ground and a 50° slope does not.
            return (currentWall.CanStand && Vector3.Angle(raycastHit.normal,Vector3.up) < currentWall.SlidingAngle);
        }
        return false;
    }

    private void UpdateState()
    {
        Grounded = checkGround();
        // checkWalls returns false when grounded, so currentWall then still holds the ground's
        // data.
        WallRunning = checkWalls() && currentWall.CanRun;

        jumpTimer -= Time.deltaTime;

        // Height moves toward the target at CrouchSpeed per second without overshooting: going
        // from 2 toward 1 at speed 4 with a 0.02 s step gives 1.92.
        currentHeight += Mathf.Min(MovmentConfig.CrouchSpeed * Time.deltaTime, Mathf.Abs(targetHeight - currentHeight)) * Mathf.Sign(targetHeight - currentHeight);
        if (Grounded)
        {
            jumpCounter = MovmentConfig.AirJumps;
            drag = GrabSliding ? MovmentConfig.SlidingDrag : MovmentConfig.GroundedDrag;
            
            playerCollider.height = currentHeight;
            playerCamera.transform.localPosition = new Vector3(playerCamera.transform.localPosition.x, (currentHeight / 2) - 0.5f, playerCamera.transform.localPosition.z);
        }
        else if (WallRunning) {
            if (currentWall.ResetsJump)
                jumpCounter = MovmentConfig.AirJumps;
            // The pitty window is refilled on every wall-running step and only counts down in the
            // air branch.
            pittyTimer = MovmentConfig.JumpPitty;
            drag = GrabSliding ? 10 : MovmentConfig.AirDrag;
            
        }
        else
        {
            EnviromentVelocity = Vector3.zero;
            drag = MovmentConfig.AirDrag;
            pittyTimer -= Time.deltaTime;
            playerCollider.height = MovmentConfig.AirborneHeight;            
        }
    }
    private void ProcessWallRunning()
    {
        if (WallRunning)
        {
            // A wall on the camera's right has a normal opposite its right vector, giving +10°,
            // and a wall on the left gives -10°.
            targetRoll = -10 * Vector3.Dot(Camera.main.transform.right, wallNormal);
            // Lifts against gravity by WallGrip, scaled by the squared horizontal share of the
            // normal: 1 for a vertical wall and less for a tilted one.
            playerRB.AddForce(-Physics.gravity * MovmentConfig.WallGrip * Vector3.Dot(wallNormal, Vector3.ProjectOnPlane(wallNormal, Vector3.up)), ForceMode.Acceleration);
            if (currentWall.Sticky)
            {
                playerRB.AddForce(-wallNormal * 15f, ForceMode.Acceleration);
            }
        }
        else
        {
            targetRoll = 0;
        }
    }
    private void ProcessGroundForces()
    {
        if (Grounded && !GrabSliding)
        {
            // Cancels the slope's downhill pull. A horizontal force of g·tanθ has a component of
            // g·sinθ along a slope of angle θ, so at 45° it is about 9.81.
            playerRB.AddForce(-Vector3.ProjectOnPlane(wallNormal * Physics.gravity.magnitude / wallNormal.y, Vector3.up), ForceMode.Acceleration);
        }
    }
    private void ProcessCameraRotation()
    {
        Vector2 lookInput = MovmentConfig.LookSensitivity * Look.action.ReadValue<Vector2>();
        playerRB.transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y + lookInput.x, 0);

        currentRoll -= Mathf.Min(Time.deltaTime * MovmentConfig.ViewRollSpeed, Mathf.Abs(currentRoll - targetRoll)) * Mathf.Sign(currentRoll - targetRoll);
        playerCamera.transform.localRotation = Quaternion.Euler(playerCamera.transform.rotation.eulerAngles.x + lookInput.y, 0, currentRoll);
    }
    private void ProcessMovmentInput()
    {
        input = Movement.action.ReadValue<Vector2>();
        // Target local velocity minus current local velocity. The target uses sprint speed only
        // forward, walk speed sideways and back, and zero while sliding.
        var forceDirection = (((new Vector3(input.x * MovmentConfig.WalkSpeed, 0, input.y > 0 ? input.y * MovmentConfig.SprintSpeed : input.y * MovmentConfig.WalkSpeed)) * (GrabSliding ? 0 : 1)) - (Quaternion.Inverse(playerRB.rotation) * playerRB.velocity));
        // While a direction is held, that axis may only push along it, so input never brakes speed
        // already beyond the target. With SprintSpeed 10 at 12 m/s the result is 0, not -2, and
        // axes with no input brake toward zero.
        if (input.y > 0) forceDirection.z = Mathf.Max(0, forceDirection.z);
        if (input.y < 0) forceDirection.z = Mathf.Min(0, forceDirection.z);
        if (input.x > 0) forceDirection.x = Mathf.Max(0, forceDirection.x);
        if (input.x < 0) forceDirection.x = Mathf.Min(0, forceDirection.x);

        Quaternion wallToGroundRot = Quaternion.identity;
        if (Grounded) wallToGroundRot = Quaternion.FromToRotation(playerRB.transform.up, Quaternion.Inverse(playerRB.rotation) * wallNormal);
        // The vertical part is dropped. On the ground the force is turned onto the slope plane, in
        // the player's local space like the force itself.
        playerRB.AddRelativeForce(wallToGroundRot * (Vector3.Scale(forceDirection, Vector3.one - Vector3.up) * ((Grounded || WallRunning) ? MovmentConfig.Acceleration : MovmentConfig.AirborneAcceleration)), ForceMode.Acceleration);
    }
    private void ProcessDrag()
    {
        // Relative to EnviromentVelocity, each step keeps 1 - drag·dt of the velocity: drag 5 at
        // 0.02 s keeps 90%, so the player slows toward the moving surface's speed.
        playerRB.velocity = EnviromentVelocity + (playerRB.velocity- EnviromentVelocity) * (1 - Time.deltaTime * drag);
    }
    void FixedUpdate()
    {
        // State is updated first so the force steps read this step's flags. Drag sets velocity
        // directly, while the forces added before it are applied by the physics step afterwards.
        UpdateState();
        ProcessWallRunning();
        ProcessGroundForces();
        ProcessMovmentInput();
        ProcessDrag();
    }

    private void Update()
    {
        ProcessCameraRotation();
    }

}
