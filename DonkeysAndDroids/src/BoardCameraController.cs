using Godot;

// Controls a Camera3D that orbits around the board, with zoom limited so it never exceeds a
// "zoomed out" distance based on board size.
//  - WASD: move camera target in the horizontal plane (relative to camera yaw).
//  - Q / E   or D-pad left/right: rotate around the board in 60° steps with a tween.
//  - Mouse wheel / D-pad up/down / analog stick: zoom in/out within computed limits.
public partial class BoardCameraController : Camera3D
{
    [ExportCategory("Movement")]
    [Export] public float MoveSpeed = 10.0f; // units per second for camera target

    [ExportCategory("Rotation")]
    [Export] public float PitchDegrees = 60.0f;        // fixed downward angle above horizontal
    [Export] public float RotationDuration = 0.35f;    // seconds for 60° tween

    [ExportCategory("Zoom")]
    [Export] public float MinZoomDistance = 8.0f;      // closest allowed distance
    [Export] public float MaxZoomOutFactor = 2.2f;     // multiplies half the longest board axis
    [Export] public float WheelZoomStep = 3.0f;        // distance change per wheel "click"
    [Export] public float PadZoomSpeed = 40.0f;        // distance per second from gamepad
    [Export] public float GamepadDeadZone = 0.4f;
    [Export] public float GamepadRotateRepeatDelay = 1.0f;

    // Reference to the board so we can drive its orbit. This gets set in the editor.
    [Export] public HexBoard3D HexBoard { get; set; }

    public float YawDegrees
    {
        get => m_YawDegrees;
        set
        {
            m_YawDegrees = value;
            UpdateTransformFromOrbit();
        }
    }

    private Vector3 m_TargetPosition = new Vector3(-1.0f, 0.0f, 3.0f);
    private float m_Distance; // Current orbit distance (between min and max).
    private float m_MinDistance;
    private float m_MaxDistance;
    private float m_YawDegrees = 0.0f;

    private Rect2 m_BoardRect; // In XZ-plane for clamping movement.

    private int m_RotationIndex = 0; // Discrete 60° steps index.
    private Tween m_RotationTween;

    private float m_PendingWheelSteps = 0.0f; // Accumulate wheel input during _UnhandledInput.
    private float m_RotateAxisTimer = 0.0f;   // Debounce for analog-stick rotation.
    private int m_RotateAxisDir = 0;          // -1 left, 1 right.

    public override void _Ready()
    {
        // Bounds must be set first because InitOrbit uses m_MinDistance and m_MaxDistance.
        InitBoardBounds();
        InitOrbit();
    }

    // Compute target/focus and movement bounds from the board.
    private void InitBoardBounds()
    {
        if (HexBoard != null && HexBoard.BoardBounds.Size != Vector2.Zero)
        {
            m_BoardRect = HexBoard.BoardBounds;

            Vector2 center = m_BoardRect.Position + m_BoardRect.Size * 0.5f;
            // Tiles are centered at cube coordinates, so get rid of the half-tile offset from the side.
            m_TargetPosition = new Vector3(center.X - 1.0f, 0.0f, center.Y + 3.0f);
        }
        else
        {
            // This 20x20 rect around the origin is used when there is no board or its bounds are
            // empty. The same empty check also keeps ClampTargetToBoard active.
            m_BoardRect = new Rect2(-10.0f, -10.0f, 20.0f, 20.0f);
            m_TargetPosition = new Vector3(-1.0f, 0.0f, 3.0f);
        }

        float halfSize = Mathf.Max(m_BoardRect.Size.X, m_BoardRect.Size.Y) * 0.5f;
        m_MinDistance = MinZoomDistance;
        // Max distance is never less than twice the minimum, so a small board still leaves room to
        // zoom. Example: for a 20x20 board, halfSize is 10, 10 * 2.2 = 22, and 22 is larger than
        // 16.
        m_MaxDistance = Mathf.Max(m_MinDistance * 2.0f, halfSize * MaxZoomOutFactor);
    }

    // Initialize orbit state from existing transform.
    private void InitOrbit()
    {
        Transform3D t = GlobalTransform;
        float yawRad = t.Basis.GetEuler(EulerOrder.Yxz).Y;
        float yawDeg = Mathf.RadToDeg(yawRad);
        // The starting yaw is snapped to the nearest 60° step. Example: a yaw of -70° rounds to
        // -1, and PosMod turns that into index 5, which is 300°.
        m_RotationIndex = Mathf.PosMod(Mathf.RoundToInt(yawDeg / 60.0f), 6);
        m_YawDegrees = m_RotationIndex * 60.0f;

        // The camera starts three quarters of the way out. Example: with min 8 and max 22 the
        // distance is 14 * 0.75 + 8 = 18.5.
        m_Distance = (m_MaxDistance - m_MinDistance) * 0.75f + m_MinDistance;

        UpdateTransformFromOrbit();

        if (HexBoard != null)
            HexBoard.SetCameraRotationIndex(m_RotationIndex);
    }

    // Recompute camera position for: target + distance + pitch + yaw.
    private void UpdateTransformFromOrbit()
    {
        float pitchRad = Mathf.DegToRad(PitchDegrees);
        float yawRad = Mathf.DegToRad(m_YawDegrees);

        float horizontal = m_Distance * Mathf.Cos(pitchRad);
        float vertical = m_Distance * Mathf.Sin(pitchRad);

        float x = Mathf.Sin(yawRad) * horizontal;
        float z = Mathf.Cos(yawRad) * horizontal;
        float y = vertical;

        Vector3 offset = new Vector3(x, y, z);
        GlobalPosition = m_TargetPosition + offset;

        LookAt(m_TargetPosition, Vector3.Up);
    }

    public override void _Process(double delta)
    {
        float dt = (float)delta;

        HandleRotationInput(dt);
        HandleMovementInput(dt);
        HandleZoomInput(dt);
    }

    // Use _UnhandledInput for mouse wheel so UI can consume it.
    public override void _UnhandledInput(InputEvent @event)
    {
        if (@event is InputEventMouseButton mouseButton && mouseButton.Pressed)
        {
            if (mouseButton.ButtonIndex == MouseButton.WheelUp)
                m_PendingWheelSteps -= 1.0f; // zoom in = negative distance delta
            else if (mouseButton.ButtonIndex == MouseButton.WheelDown)
                m_PendingWheelSteps += 1.0f; // zoom out = positive distance delta
        }
    }

    // --- Movement (WASD) ---

    private void HandleMovementInput(float delta)
    {
        Vector2 inputDir = Vector2.Zero;

        inputDir.Y -= Input.GetActionStrength("camera_move_forward");
        inputDir.Y += Input.GetActionStrength("camera_move_back");
        inputDir.X -= Input.GetActionStrength("camera_move_left");
        inputDir.X += Input.GetActionStrength("camera_move_right");

        // With no input the method returns early, so the transform is not rebuilt every frame.
        if (inputDir.LengthSquared() < 0.0001f)
            return;

        // Directions relative to camera yaw in XZ-plane.
        float yawRad = Mathf.DegToRad(m_YawDegrees);
        Vector2 forward = new Vector2(Mathf.Sin(yawRad), Mathf.Cos(yawRad));
        // Right is forward turned a quarter turn in the XZ plane. Forward points from the target
        // toward the camera, so negative inputDir.Y moves the view away from the viewer.
        Vector2 right = new Vector2(forward.Y, -forward.X);

        Vector2 dir = right * inputDir.X + forward * inputDir.Y;
        Vector2 move = dir * MoveSpeed * delta;

        m_TargetPosition.X += move.X;
        m_TargetPosition.Z += move.Y;

        ClampTargetToBoard();
        UpdateTransformFromOrbit();
    }

    // --- Zoom (mouse wheel + gamepad dpad/stick) ---

    private void HandleZoomInput(float delta)
    {
        float distanceDelta = 0.0f;

        // Gamepad dpad/stick Y: -1 up (zoom in), +1 down (zoom out).
        float padZoom = Input.GetActionStrength("camera_zoom_out") - Input.GetActionStrength("camera_zoom_in");
        if (Mathf.Abs(padZoom) > 0.001f)
        {
            distanceDelta += padZoom * PadZoomSpeed * delta;
        }

        // Mouse wheel accumulated from _UnhandledInput.
        if (Mathf.Abs(m_PendingWheelSteps) > 0.001f)
        {
            // Treat PendingWheelSteps as "steps"; convert to distance.
            distanceDelta += m_PendingWheelSteps * WheelZoomStep;
            // Wheel steps are used once per frame and then cleared, so a step is never applied
            // twice.
            m_PendingWheelSteps = 0.0f;
        }

        if (Mathf.Abs(distanceDelta) < 0.0001f)
            return;

        m_Distance = Mathf.Clamp(m_Distance + distanceDelta, m_MinDistance, m_MaxDistance);
        UpdateTransformFromOrbit();
    }

    // --- Rotation (Q/E + dpad left/right) ---

    private void HandleRotationInput(float delta)
    {
        // Discrete button presses.
        if (Input.IsActionJustPressed("camera_rotate_left"))
            QueueRotate(-1);
        if (Input.IsActionJustPressed("camera_rotate_right"))
            QueueRotate(1);

        // Analog-style repeat for dpad/left stick.
        float raw = Input.GetActionStrength("camera_rotate_right") - Input.GetActionStrength("camera_rotate_left");
        int dir = 0;
        if (raw > GamepadDeadZone)
            dir = 1;
        else if (raw < -GamepadDeadZone)
            dir = -1;

        if (dir != 0)
        {
            // A new or reversed stick direction turns the camera at once. Holding the stick then
            // repeats the turn once every GamepadRotateRepeatDelay seconds.
            if (m_RotateAxisDir != dir)
            {
                m_RotateAxisDir = dir;
                m_RotateAxisTimer = 0.0f;
                QueueRotate(dir);
            }
            else
            {
                m_RotateAxisTimer += delta;
                if (m_RotateAxisTimer >= GamepadRotateRepeatDelay)
                {
                    m_RotateAxisTimer = 0.0f;
                    QueueRotate(dir);
                }
            }
        }
        else
        {
            // Letting go of the stick resets the state, so the next push turns the camera
            // immediately.
            m_RotateAxisDir = 0;
            m_RotateAxisTimer = 0.0f;
        }
    }

    // Rotate by 60° steps with a tween, and sync with board.
    private void QueueRotate(int steps)
    {
        // While m_RotationTween is non-null, presses are dropped, not queued. The index, the board
        // and the tween therefore always agree on one target.
        if (steps == 0 || m_RotationTween != null)
            return; // ignore new rotations while tweening

        // PosMod keeps the index in 0..5 for negative steps too. Example: 0 + (-1) gives 5.
        m_RotationIndex = Mathf.PosMod(m_RotationIndex + steps, 6);

        float targetYaw = m_RotationIndex * 60.0f;
        float startYaw = m_YawDegrees;

        // Shortest-path delta in [-180, 180].
        float delta = Mathf.Wrap(targetYaw - startYaw, -180.0f, 180.0f);
        targetYaw = startYaw + delta;

        // The board is told the new direction when the turn starts, not when the tween ends.
        HexBoard?.SetCameraRotationIndex(m_RotationIndex);

        m_RotationTween = CreateTween();
        m_RotationTween.SetTrans(Tween.TransitionType.Back);
        m_RotationTween.SetEase(Tween.EaseType.Out);
        // This tweens the YawDegrees property by name, so that property must keep this exact name.
        // Its setter is what moves the camera on every tween step.
        m_RotationTween.TweenProperty(this, "YawDegrees", targetYaw, RotationDuration);
        m_RotationTween.TweenCallback(Callable.From(() =>
        {
            // Snap to the exact discrete angle to avoid drift.
            YawDegrees = m_RotationIndex * 60.0f;
            m_RotationTween = null;
        }));
    }

    private void ClampTargetToBoard()
    {
        // X/Z in board space.
        if (m_BoardRect.Size == Vector2.Zero)
            return;

        float minX = m_BoardRect.Position.X;
        float maxX = m_BoardRect.Position.X + m_BoardRect.Size.X;
        float minZ = m_BoardRect.Position.Y;
        float maxZ = m_BoardRect.Position.Y + m_BoardRect.Size.Y;

        // Only the orbit target is clamped to the board; the camera itself can sit outside it.
        m_TargetPosition.X = Mathf.Clamp(m_TargetPosition.X, minX, maxX);
        m_TargetPosition.Z = Mathf.Clamp(m_TargetPosition.Z, minZ, maxZ);
    }
}
