/*
 * Draws a hex board in Godot 3D and tracks which cell the player points at and selects. Building
 * the board gives each cell one child root node holding a hex mesh, optional debuff areas, a POI
 * sprite and an info overlay, while m_CellByHex and m_CellNodes map each Hex to its current cell
 * and node. Mouse events, or the screen centre each frame under gamepad input, are cast as a ray
 * onto the Y=0 plane to move the highlight, and "cell_select" copies that highlight into the
 * selection. ModifyCell and ModifyPoi update the lookup at once but queue the visual rebuild and
 * effects onto a caller-supplied Tween. A camera rotation index rotates every cell root and remaps
 * directional sprite textures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Godot;
using FenveTro.Game;
using FenveTro.Game.Board;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

/// <summary>
/// 3D hex board visualization: hex cell meshes, hover/selection highlight meshes, and POI sprites.
/// </summary>
public partial class HexBoard3D : Node3D {
    /// <summary>
    /// Heights above the cell root: the POI sprite sits at 0.15 and the info overlay (amount label
    /// or checkmark) at 0.25, so the overlay stays above the sprite.
    /// </summary>
    private const float PoiHeight = 0.15f;
    private const float PoiInfoHeight = 0.25f;

    /// <summary>
    /// Pivots are passed to ApplyPivot; the default (0.5, 1) gives no horizontal offset and an
    /// offset of half the texture height vertically.
    /// </summary>
    [ExportGroup("POI Pivots (normalized, 0–1)")]
    [Export] public Vector2 CratePivot { get; set; } = new(0.5f, 1);
    [Export] public Vector2 ShedPivot { get; set; } = new(0.5f, 1);
    [Export] public Vector2 TowerPivot { get; set; } = new(0.5f, 1);
    [Export] public Vector2 DonkeyPivot { get; set; } = new(0.5f, 1);
    [Export] public Vector2 AvatarPivot { get; set; } = new(0.5f, 1);

    /// <summary>
    /// Indexed by the integer value of ECellType; a missing or null slot falls back to a plain
    /// material in GetMaterialForType.
    /// </summary>
    [Export] public Godot.Collections.Array<Material> CellTypeMaterials { get; set; } = [];

    [ExportGroup("POI Textures")]
    [Export] public Texture2D? CrateTexture { get; set; }
    [Export] public Texture2D? ShedTexture { get; set; }
    [Export] public Texture2D? TowerTexture { get; set; }
    [Export] public Texture2D? AvatarRightTexture { get; set; }
    [Export] public Texture2D? AvatarTopRightTexture { get; set; }
    [Export] public Texture2D? AvatarTopLeftTexture { get; set; }
    [Export] public Texture2D? AvatarLeftTexture { get; set; }
    [Export] public Texture2D? AvatarBottomLeftTexture { get; set; }
    [Export] public Texture2D? AvatarBottomRightTexture { get; set; }
    [Export] public Texture2D? DonkeyRightTexture { get; set; }
    [Export] public Texture2D? DonkeyTopRightTexture { get; set; }
    [Export] public Texture2D? DonkeyTopLeftTexture { get; set; }
    [Export] public Texture2D? DonkeyLeftTexture { get; set; }
    [Export] public Texture2D? DonkeyBottomLeftTexture { get; set; }
    [Export] public Texture2D? DonkeyBottomRightTexture { get; set; }

    [Export] public Texture2D? CheckmarkTexture { get; set; }

    [ExportGroup("Cell effects")]
    [Export] public PackedScene? DebuffScene { get; set; }
    [Export] public Color CorruptColor { get; set; } = new(0.6f, 0.1f, 0.8f, 0.45f);
    [Export] public Color InterferenceColor { get; set; } = new(0.1f, 0.8f, 0.6f, 0.45f);

    [ExportGroup("Highlight")]
    [Export] public Material? HighlightMaterial { get; set; }
    [Export] public float HighlightHeight { get; set; } = 0.02f;
    [Export] public Material? SelectedMaterial { get; set; }
    [Export] public float SelectedHeight { get; set; } = 0.03f;

    /// <summary>
    /// Scales inversely with game speed, e.g. GameSpeed 1.5 gives 0.25 s; a speed of zero makes the
    /// float division yield infinity.
    /// </summary>
    public float TotalAnimationDuration {
        get => 0.375f / SettingsManager.Instance.GameSpeed;
    }

    /// <summary>
    /// Set by UpdateHighlight, cleared by HideHighlight and ClearBoard; UpdateCellLookup swaps in a
    /// newer cell for the same hex.
    /// </summary>
    public Cell? HighlightedCell { get; private set; } = null;
    public Cell? SelectedCell { get; private set; } = null;

    /// <summary>
    /// Spans only the cell centres, not the hex outlines, and is empty when the board has no cells.
    /// </summary>
    public Rect2 BoardBounds { get; private set; } = new();

    private readonly Dictionary<Avatar, Sprite3D> m_AvatarSprites = [];
    private readonly Dictionary<Hex, Cell> m_CellByHex = [];
    private readonly Dictionary<Hex, Node3D> m_CellNodes = [];
    private readonly Dictionary<Donkey, Sprite3D> m_DonkeySprites = [];
    /// <summary>
    /// One mesh shared by every cell, highlight, selection and effect instance; materials are
    /// applied per instance through MaterialOverride.
    /// </summary>
    private readonly ArrayMesh m_HexMesh = HexMeshBuilder.CreateFlatHexMesh();
    /// <summary>
    /// Every POI sprite ever built, kept for _Process to turn toward the camera; entries whose node
    /// was freed stay in the list and are skipped there.
    /// </summary>
    private readonly List<Sprite3D> m_PoiSprites = [];

    private Board? m_Board;
    /// <summary>
    /// Always in 0 to 5 after SetCameraRotationIndex; each step is 60 degrees.
    /// </summary>
    private int m_CameraRotationIndex = 0;
    private MeshInstance3D? m_HighlightInstance;
    private MeshInstance3D? m_SelectedInstance;
    /// <summary>
    /// True after mouse events, false after joypad events; decides whether the highlight follows
    /// the pointer or the screen centre.
    /// </summary>
    private bool m_UseMouseHighlight = true;

    /// <summary>
    /// When nothing configured a board before the node became ready, a board is generated from a
    /// fixed seed so the scene still shows something.
    /// </summary>
    public override void _Ready() {
        if (m_Board == null) {
            SRandom seedRng = new(241);
            Board gameBoard = Board.Generate(ref seedRng, EDifficulty.Hard);
            Configure(gameBoard);
        }
    }

    /// <summary>
    /// Rebuilds this one cell at once, without a tween or effects.
    /// </summary>
    public void Configure(Cell cell) {
        UpdateCellLookup(cell);
        RebuildCellVisual(cell);
    }

    /// <summary>
    /// The highlight and the selection on this hex take the new cell too, so selecting without
    /// moving the pointer describes the cell as it is now.
    /// </summary>
    private void UpdateCellLookup(Cell cell) {
        m_CellByHex[cell.Hex] = cell;
        if (HighlightedCell?.Hex == cell.Hex)
            HighlightedCell = cell;
        if (SelectedCell?.Hex == cell.Hex)
            SelectedCell = cell;
    }

    /// <summary>
    /// UpdateCellLookup runs now, but the rebuild runs only when the tween reaches it, so lookups
    /// lead the visuals. Parallel() makes the next appended step run alongside the previous one.
    /// </summary>
    public void ModifyCell(Cell cell, EModifierId modifier, Tween tween) {
        UpdateCellLookup(cell);
        tween.TweenCallback(Callable.From(() => RebuildCellVisual(cell)));

        // This makes the first VFX step (adding the overlay meshes) start together with the
        // rebuild callback.
        tween.Parallel();

        SpawnCellUpdateVfx(cell, tween);

        // Runs alongside the last VFX step, the callback that frees the overlays, so the sound
        // plays once the fade ends; the interval then holds the tween for one more animation
        // length.
        tween.Parallel().TweenCallback(Callable.From(() => Main.Instance.Music.Play(modifier)));
        tween.TweenInterval(TotalAnimationDuration);
    }

    /// <summary>
    /// With a POI, the sound starts together with the rebuild, then the tween waits (2 s for a
    /// Donkey, otherwise TotalAnimationDuration) before the VFX; with no POI the VFX starts
    /// alongside the rebuild.
    /// </summary>
    public void ModifyPoi(Cell cell, Poi? poi, Tween tween) {
        UpdateCellLookup(cell);
        tween.TweenCallback(Callable.From(() => RebuildCellVisual(cell)));

        tween.Parallel();


        if (poi is not null) {
            tween.Parallel().TweenCallback(Callable.From(() => { Main.Instance.Music.Play(poi); }));
            tween.TweenInterval(poi is Donkey ? 2.0 : TotalAnimationDuration);
        }

        SpawnCellUpdateVfx(cell, tween);
    }


    /// <summary>
    /// Passing the same Board instance again does nothing, so per-cell updates must go through
    /// Configure(Cell), ModifyCell or ModifyPoi; null clears everything.
    /// </summary>
    public void Configure(Board board) {
        bool boardChanged = !ReferenceEquals(m_Board, board);
        m_Board = board;
        if (m_Board == null)
            ClearBoard();
        else if (boardChanged)
            BuildBoard();
    }

    /// <summary>
    /// ClearBoard already empties both lookups; BuildBoard then fills them again.
    /// </summary>
    private void BuildBoard() {
        ClearBoard();

        if (m_Board == null || m_Board.Cells.IsDefaultOrEmpty) {
            BoardBounds = new Rect2();
            return;
        }

        m_CellByHex.Clear();
        m_CellNodes.Clear();


        // Bounds use hex centre positions, whose Y becomes Z in 3D. Centres with X from 0 to 3 and
        // Y from -1 to 2 give a Rect2 at (0, -1) with size (3, 3).
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minY = float.MaxValue;
        float maxY = float.MinValue;
        bool hasAny = false;

        foreach (Cell cell in m_Board.Cells) {
            m_CellByHex[cell.Hex] = cell;

            System.Numerics.Vector2 worldPos = cell.Hex.ToWorld();
            BuildCellNode(cell);

            float x = worldPos.X;
            float y = worldPos.Y;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (y < minY) minY = y;
            if (y > maxY) maxY = y;
            hasAny = true;
        }

        if (hasAny)
            BoardBounds = new Rect2(new Vector2(minX, minY), new Vector2(maxX - minX, maxY - minY));
        else
            BoardBounds = new Rect2();

        // ClearBoard nulled both instances, so these create fresh highlight and selection meshes
        // for the new board.
        CreateHighlightMesh();
        CreateSelectedMesh();


    }

    /// <summary>
    /// QueueFree is deferred, so old nodes stay in the tree until the frame ends; the highlight and
    /// selection meshes are children too and get freed, which is why their fields are nulled.
    /// </summary>
    private void ClearBoard() {
        foreach (Node child in GetChildren())
            child.QueueFree();
        m_PoiSprites.Clear();
        m_AvatarSprites.Clear();
        m_DonkeySprites.Clear();
        m_CellByHex.Clear();
        m_CellNodes.Clear();
        m_HighlightInstance = null;
        m_SelectedInstance = null;
        HighlightedCell = null;
        SelectedCell = null;
    }

    /// <summary>
    /// Turns each POI sprite toward the camera on the horizontal plane only, by aiming at a target
    /// at the sprite's own height; the true argument makes the sprite's +Z front face that target.
    /// </summary>
    public override void _Process(double delta) {
        Camera3D? camera = GetViewport()?.GetCamera3D();
        if (camera == null)
            return;

        Vector3 cameraPos = camera.GlobalPosition;
        foreach (Sprite3D sprite in m_PoiSprites) {
            if (!GodotObject.IsInstanceValid(sprite))
                continue;
            Vector3 pos = sprite.GlobalPosition;
            Vector3 target = new(cameraPos.X, pos.Y, cameraPos.Z);
            sprite.LookAtFromPosition(sprite.GlobalPosition, target, Vector3.Up, true);
        }

        // In gamepad mode the highlight follows the screen centre every frame; in mouse mode it
        // updates only on mouse events in _UnhandledInput.
        if (!m_UseMouseHighlight)
            UpdateHighlight(camera);
    }

    /// <summary>
    /// Selection uses the highlight from before this event, because the highlight update below runs
    /// after it.
    /// </summary>
    public override void _UnhandledInput(InputEvent @event) {
        if (Input.IsActionJustPressed("cell_select", false) && HighlightedCell != null)
            SelectCell(HighlightedCell);

        switch (@event) {
            case InputEventMouseMotion:
            case InputEventMouseButton:
                m_UseMouseHighlight = true;
                Camera3D? camera = GetViewport()?.GetCamera3D();
                if (camera != null)
                    UpdateHighlight(camera);
                break;
            case InputEventJoypadMotion:
            case InputEventJoypadButton:
                m_UseMouseHighlight = false;
                break;
        }
    }

    /// <summary>
    /// The guard stops a second highlight mesh from being added; the fallback material is 40%
    /// white, unshaded and drawn without depth test so it shows over the cell.
    /// </summary>
    private void CreateHighlightMesh() {
        if (m_HighlightInstance != null)
            return;
        m_HighlightInstance = new MeshInstance3D {
            Mesh = m_HexMesh,
            Name = "HighlightHex",
            Visible = false
        };
        if (HighlightMaterial != null)
            m_HighlightInstance.MaterialOverride = HighlightMaterial;
        else {
            StandardMaterial3D mat = new() {
                ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded,
                Transparency = BaseMaterial3D.TransparencyEnum.Alpha,
                AlbedoColor = new Color(1f, 1f, 1f, 0.4f),
                NoDepthTest = true
            };
            m_HighlightInstance.MaterialOverride = mat;
        }

        AddChild(m_HighlightInstance);
    }

    /// <summary>
    /// MemberNotNull lets SelectCell use m_SelectedInstance right after calling this; the fallback
    /// is 60% white, so the selection reads stronger than the highlight.
    /// </summary>
    [MemberNotNull(nameof(m_SelectedInstance))]
    private void CreateSelectedMesh() {
        if (m_SelectedInstance != null) { return; }
        
        m_SelectedInstance = new MeshInstance3D
        {
            Mesh = m_HexMesh,
            Name = "SelectedHex",
            Visible = false
        };
        if (SelectedMaterial != null)
            m_SelectedInstance.MaterialOverride = SelectedMaterial;
        else {
            StandardMaterial3D mat = new() {
                ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded,
                Transparency = BaseMaterial3D.TransparencyEnum.Alpha,
                AlbedoColor = new Color(1f, 1f, 1f, 0.6f),
                NoDepthTest = true
            };
            m_SelectedInstance.MaterialOverride = mat;
        }

        AddChild(m_SelectedInstance);
    }

    /// <summary>
    /// Intersects the view ray with the Y=0 plane. With the camera at Y=10 and ray direction
    /// Y=-0.5, t is 20 and the hit point is origin + dir * 20.
    /// </summary>
    private void UpdateHighlight(Camera3D camera) {
        if (m_Board == null || m_Board.Cells.IsDefaultOrEmpty)
            return;
        Viewport? vp = GetViewport();
        if (vp == null)
            return;

        Vector2 mousePosition;

        if (m_UseMouseHighlight) {
            mousePosition = vp.GetMousePosition();
        } else {
            mousePosition = vp.GetVisibleRect().Size * 0.5f;
        }

        Vector3 rayOrigin = camera.ProjectRayOrigin(mousePosition);
        Vector3 rayDir = camera.ProjectRayNormal(mousePosition);
        // A ray nearly parallel to the plane has no usable hit, so the highlight is hidden.
        if (Mathf.Abs(rayDir.Y) < 0.0001f) {
            HideHighlight();
            return;
        }

        float t = -rayOrigin.Y / rayDir.Y;
        // A negative t means the plane lies behind the camera.
        if (t < 0) {
            HideHighlight();
            return;
        }

        Vector3 worldHit = rayOrigin + rayDir * t;
        // World X and Z are passed as the 2D coordinates that Hex.FromWorld takes, matching how
        // ToWorld's Y becomes Z elsewhere.
        Hex hoveredHex = Hex.FromWorld(new System.Numerics.Vector2(worldHit.X, worldHit.Z));
        if (!m_CellByHex.TryGetValue(hoveredHex, out var cell)) {
            HideHighlight();
            return;
        }


        // Hovering the same hex again leaves the state as it is; a newer cell for that hex is
        // already swapped in by UpdateCellLookup.
        if (HighlightedCell is not null && HighlightedCell.Hex.Equals(hoveredHex)) { return; }

        HighlightedCell = cell;

        if (m_HighlightInstance != null) {
            System.Numerics.Vector2 p = cell.Hex.ToWorld();
            Vector3 highlightPosition = new(p.X, HighlightHeight, p.Y);
            m_HighlightInstance.Transform = new Transform3D(Basis.Identity, highlightPosition);
            m_HighlightInstance.Visible = true;
        }
    }

    /// <summary>
    /// Only ClearBoard clears the selection; selecting another cell just moves the selection mesh.
    /// </summary>
    private void SelectCell(Cell cell) {
        if (cell == null)
            return;

        SelectedCell = cell;

        if (m_SelectedInstance == null)
            CreateSelectedMesh();

        System.Numerics.Vector2 p = cell.Hex.ToWorld();
        // SelectedHeight defaults a little above HighlightHeight, so the selection draws above the
        // highlight when both are on one hex.
        Vector3 selectedPosition = new(p.X, SelectedHeight, p.Y);
        m_SelectedInstance.Transform = new Transform3D(Basis.Identity, selectedPosition);
        m_SelectedInstance.Visible = true;
        Tooltip.Instance?.Describe(cell);
    }

    private void HideHighlight() {
        HighlightedCell = null;
        if (m_HighlightInstance != null)
            m_HighlightInstance.Visible = false;
    }

    /// <summary>
    /// The root carries the camera rotation, so all children rotate with the cell. The new root
    /// replaces any earlier entry in m_CellNodes for this hex.
    /// </summary>
    private void BuildCellNode(Cell cell) {
        Hex hex = cell.Hex;

        Node3D root = new() { Name = $"Cell_{hex}" };
        root.Transform = BuildCellTransform(cell);

        MeshInstance3D hexMesh = new() {
            Mesh = m_HexMesh,
            Name = "HexMesh"
        };

        Material? material = GetMaterialForType(cell.Type);
        if (material != null)
            hexMesh.MaterialOverride = material;

        root.AddChild(hexMesh);

        if (DebuffScene is not null) {
            foreach (Modifier modifier in cell.Modifiers) {
                // Unreliable modifiers get InterferenceColor and corrupt ones CorruptColor; one
                // area is added for each matching modifier.
                if (modifier is not (UnreliableModifierBase or CorruptModifierBase)) { continue; }

                if (modifier.DebuffSources.Count > 0) { continue; } // don't show inherited debuffs

                CorruptionArea area = DebuffScene.Instantiate<CorruptionArea>();
                area.Color = modifier is UnreliableModifierBase ? InterferenceColor : CorruptColor;
                area.Position = new Vector3(0, 0.1f, 0);

                root.AddChild(area);
            }
        }

        if (cell.Poi != null) {
            (Texture2D? tex, Vector2 pivot) = GetTextureAndPivotForPoi(cell.Poi);
            // A null texture (unset export or unknown POI type) means no sprite, and the POI is
            // then missing from the rotation dictionaries.
            if (tex is not null) {
                Sprite3D sprite = new Sprite3D {
                    Texture = tex,
                    Billboard = BaseMaterial3D.BillboardModeEnum.Enabled,
                    Centered = true,
                    NoDepthTest = true,
                    PixelSize = 0.01f,
                    Name = cell.Poi.GetType().Name + "_Sprite"
                };
                ApplyPivot(sprite, pivot);
                sprite.Position = new Vector3(0, PoiHeight, 0);
                root.AddChild(sprite);
                // Registering the sprite lets _Process turn it to the camera and
                // SetCameraRotationIndex swap direction textures for avatars and donkeys.
                m_PoiSprites.Add(sprite);

                if (cell.Poi is Avatar avatar)
                    m_AvatarSprites[avatar] = sprite;
                else if (cell.Poi is Donkey donkey)
                    m_DonkeySprites[donkey] = sprite;
            }

            // separate overlay so pivot and checkmark/amount stay aligned
            Node3D? info = BuildPoiInfoNode(cell);
            if (info != null) {
                info.Position = new Vector3(0, PoiInfoHeight, 0);
                root.AddChild(info);
            }
        }

        AddChild(root);
        m_CellNodes[hex] = root;
    }

    /// <summary>
    /// The old node is freed deferred and the new one built at once, so both exist until the frame
    /// ends; the sprite dictionaries now point at the new sprite for the same POI.
    /// </summary>
    private void RebuildCellVisual(Cell cell) {
        if (m_CellNodes.TryGetValue(cell.Hex, out Node3D? existing) && GodotObject.IsInstanceValid(existing))
            existing.QueueFree();
        BuildCellNode(cell);
    }

    private Godot.Transform3D BuildCellTransform(Cell cell) {
        System.Numerics.Vector2 worldPos = cell.Hex.ToWorld();
        Vector3 position = new(worldPos.X, 0, worldPos.Y);
        // Rotates about Y by 60 degrees per index, e.g. index 2 gives 120 degrees, which is 2π/3
        // radians.
        Basis rotation = Basis.Rotated(Vector3.Up, Mathf.Pi * 60 * m_CameraRotationIndex / 180);

        return new Transform3D(rotation, position);
    }

    /// <summary>
    /// Only transforms change; cells with no node or a freed node are skipped.
    /// </summary>
    private void UpdateCellTransforms() {
        if (m_Board == null || m_Board.Cells.IsDefaultOrEmpty) { return; }

        foreach (Cell cell in m_Board.Cells) {
            if (!m_CellNodes.TryGetValue(cell.Hex, out Node3D? cellNode) || !GodotObject.IsInstanceValid(cellNode)) { continue; }

            cellNode.Transform = BuildCellTransform(cell);
        }
    }

    /// <summary>
    /// A fallback creates a new per-pixel material on every call, so each such cell gets its own
    /// instance.
    /// </summary>
    private Material GetMaterialForType(ECellType type) {
        if (CellTypeMaterials != null && CellTypeMaterials.Count > (int)type && CellTypeMaterials[(int)type] != null)
            return CellTypeMaterials[(int)type];
        return new StandardMaterial3D { ShadingMode = BaseMaterial3D.ShadingModeEnum.PerPixel };
    }

    /// <summary>
    /// The null-forgiving operators only silence nullability checks; an unset texture still comes
    /// back null, and an unknown POI type gives a null texture with a zero pivot.
    /// </summary>
    private (Texture2D? tex, Vector2 pivot) GetTextureAndPivotForPoi(Poi poi) {
        return poi switch {
            Crate => (CrateTexture!, CratePivot),
            Shed => (ShedTexture!, ShedPivot),
            Tower => (TowerTexture!, TowerPivot),
            Donkey donkey => (GetDonkeyTexture(donkey.Direction), DonkeyPivot),
            Avatar avatar => (GetAvatarTexture(avatar.Direction), AvatarPivot),
            _ => (null!, default)
        };
    }

    /// <summary>
    /// Crates show their amount while it is above zero and sheds show "-N" while some remain; at
    /// zero or below both show a checkmark, and the result is null with no checkmark texture or for
    /// other POI types.
    /// </summary>
    private Node3D? BuildPoiInfoNode(Cell cell) {
        if (cell.Poi == null)
            return null;

        switch (cell.Poi) {
            case Crate crate:
                if (crate.Amount > 0) {
                    Label3D label = new() {
                        Text = crate.Amount.ToString(),
                        FontSize = 72,
                        Name = "Crate_Amount",
                        Billboard = BaseMaterial3D.BillboardModeEnum.Enabled
                    };
                    return label;
                }
                else {
                    Sprite3D? checkmark = CreateCheckmarkSprite();
                    if (checkmark is not null) checkmark.Name = "Crate_Checkmark";
                    return checkmark;
                }

            case Shed shed:
                int remaining = shed.Remaining;
                if (remaining > 0) {
                    Label3D label = new() {
                        Text = $"-{remaining}",
                        FontSize = 72,
                        Name = "Shed_Remaining",
                        Billboard = BaseMaterial3D.BillboardModeEnum.Enabled
                    };
                    return label;
                }
                else {
                    Sprite3D? checkmark = CreateCheckmarkSprite();
                    if (checkmark is not null) checkmark.Name = "Shed_Checkmark";
                    return checkmark;
                }
        }

        return null;
    }

    private Sprite3D? CreateCheckmarkSprite() {
        if (CheckmarkTexture == null)
            return null;
        Sprite3D sprite = new() {
            Texture = CheckmarkTexture,
            Billboard = BaseMaterial3D.BillboardModeEnum.Enabled,
            Centered = true,
            NoDepthTest = true,
            PixelSize = 0.01f,
            Name = "CheckmarkSprite"
        };

        return sprite;
    }

    /// <summary>
    /// The offset in pixels is (pivot − 0.5) × texture size. Pivot (0.5, 1) on a 64×128 texture
    /// gives (0, 64), which is 0.64 world units at PixelSize 0.01.
    /// </summary>
    private void ApplyPivot(Sprite3D sprite, Vector2 pivotNormalized) {
        Texture2D? tex = sprite.Texture;
        if (tex == null)
            return;

        Vector2 texSize = tex.GetSize();

        Vector2 centered = pivotNormalized - new Vector2(0.5f, 0.5f);
        Vector2 pixelOffset = centered * texSize;

        sprite.Offset = pixelOffset;
    }

    /// <summary>
    /// PosMod keeps the index in 0 to 5, so -1 becomes 5 and 7 becomes 1; an unchanged index
    /// returns before any work.
    /// </summary>
    public void SetCameraRotationIndex(int rotationIndex) {
        rotationIndex = Mathf.PosMod(rotationIndex, 6);
        if (m_CameraRotationIndex == rotationIndex) { return; }

        m_CameraRotationIndex = rotationIndex;
        UpdateCellTransforms();

        // Facing is drawn relative to the screen, so a camera turn needs new direction textures
        // and a fresh pivot for the new texture size.
        foreach (var entry in m_AvatarSprites) {
            Avatar avatar = entry.Key;
            Sprite3D sprite = entry.Value;
            if (!GodotObject.IsInstanceValid(sprite))
                continue;
            sprite.Texture = GetAvatarTexture(avatar.Direction);

            ApplyPivot(sprite, AvatarPivot);
        }

        foreach (var entry in m_DonkeySprites) {
            Donkey donkey = entry.Key;
            Sprite3D sprite = entry.Value;
            if (!GodotObject.IsInstanceValid(sprite))
                continue;
            sprite.Texture = GetDonkeyTexture(donkey.Direction);
            ApplyPivot(sprite, DonkeyPivot);
        }
    }

    /// <summary>
    /// Subtracting the rotation turns a world direction into a screen direction. World index 4 at
    /// rotation 1 gives screen index 3, and PosMod wraps negative differences. An unset texture
    /// comes back null.
    /// </summary>
    private Texture2D GetAvatarTexture(EDirection worldDirection) {
        int worldIndex = (int)worldDirection;
        int screenIndex = Mathf.PosMod(worldIndex - m_CameraRotationIndex, (int)EDirection.Max);

        return (EDirection)screenIndex switch {
            EDirection.Right => AvatarRightTexture!,
            EDirection.TopRight => AvatarTopRightTexture!,
            EDirection.TopLeft => AvatarTopLeftTexture!,
            EDirection.Left => AvatarLeftTexture!,
            EDirection.BottomLeft => AvatarBottomLeftTexture!,
            EDirection.BottomRight => AvatarBottomRightTexture!,
            _ => throw new UnreachableException()
        };
    }

    /// <summary>
    /// Same world-to-screen remapping as GetAvatarTexture, applied to the donkey textures.
    /// </summary>
    private Texture2D GetDonkeyTexture(EDirection worldDirection) {
        int worldIndex = (int)worldDirection;
        int screenIndex = Mathf.PosMod(worldIndex - m_CameraRotationIndex, (int)EDirection.Max);

        return (EDirection)screenIndex switch {
            EDirection.Right => DonkeyRightTexture!,
            EDirection.TopRight => DonkeyTopRightTexture!,
            EDirection.TopLeft => DonkeyTopLeftTexture!,
            EDirection.Left => DonkeyLeftTexture!,
            EDirection.BottomLeft => DonkeyBottomLeftTexture!,
            EDirection.BottomRight => DonkeyBottomRightTexture!,
            _ => throw new UnreachableException()
        };
    }

    /// <summary>
    /// Two overlay hexes sit in board space at the cell's position, not under the cell root, so a
    /// rebuild of the cell does not free them. Each has its own material so its alpha can fade
    /// separately.
    /// </summary>
    private void SpawnCellUpdateVfx(Cell cell, Tween tween) {
        MeshInstance3D mesh1 = new MeshInstance3D { Mesh = m_HexMesh };
        MeshInstance3D mesh2 = new MeshInstance3D { Mesh = m_HexMesh };

        StandardMaterial3D material1 = new StandardMaterial3D { ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded, Transparency = BaseMaterial3D.TransparencyEnum.Alpha, AlbedoColor = new Color(1f, 1f, 1f, 0.4f), NoDepthTest = true };
        StandardMaterial3D material2 = new StandardMaterial3D { ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded, Transparency = BaseMaterial3D.TransparencyEnum.Alpha, AlbedoColor = new Color(1f, 1f, 1f, 0.4f), NoDepthTest = true };
        mesh1.MaterialOverride = material1;
        mesh2.MaterialOverride = material2;

        System.Numerics.Vector2 parentPos = cell.Hex.ToWorld();
        Vector3 parentPosVec = new(parentPos.X, 0.1f, parentPos.Y);
        mesh1.Position = parentPosVec;
        mesh2.Position = parentPosVec;

        // The meshes join the tree only when the tween reaches this step, so they are not shown
        // before the effect starts.
        tween.TweenCallback(Callable.From(() => {
            AddChild(mesh1);
            AddChild(mesh2);
        }));

        // Over one animation length mesh1 widens to twice its size in X and Z, mesh2 rises by one
        // unit, and both fade from 40% alpha to fully transparent.
        tween.TweenProperty(mesh1, "scale", new Vector3(2, 1, 2), TotalAnimationDuration);
        tween.Parallel().TweenProperty(mesh2, "position", parentPosVec + new Vector3(0, 1, 0), TotalAnimationDuration);
        tween.Parallel().TweenProperty(material1, "albedo_color", new Color(1, 1, 1, 0), TotalAnimationDuration);
        tween.Parallel().TweenProperty(material2, "albedo_color", new Color(1, 1, 1, 0), TotalAnimationDuration);

        // Frees the overlays once the fade ends; ModifyCell places its sound alongside this step.
        tween.TweenCallback(Callable.From(() => {
            mesh1.QueueFree();
            mesh2.QueueFree();
        }));
    }

}
