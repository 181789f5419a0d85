/*
 * Draws a pulsing disc sized by Radius, scaling the child "Disc" mesh horizontally and driving its
 * shader each frame with a sine pulse and the exported color.
 */
using Godot;

public partial class CorruptionArea : Node3D
{
	/// <summary>
	/// Assigning Radius alone does not rescale the disc; SetRadius or ApplyRadius applies it.
	/// </summary>
	[Export] public float Radius { get; set; } = 1f;
	[Export] public float PulseSpeed  { get; set; } = 1.5f;
	[Export] public float PulseAmount { get; set; } = 0.25f;
	[Export] public Color Color       { get; set; } = new Color(0.6f, 0.1f, 0.8f, 0.45f);

	private MeshInstance3D _disc;
	private Vector3        _baseScale = Vector3.One;
	private ShaderMaterial _shaderMaterial;

	public override void _Ready()
	{
		_disc = GetNode<MeshInstance3D>("Disc");
		if (_disc == null)
		{
			GD.PushWarning("CorruptionArea: Could not find child MeshInstance3D named 'Disc'.");
			return;
		}

		_baseScale = _disc.Scale;
		ApplyRadius();

		// A shallow duplicate gives this instance its own material, so per-frame parameters do not
		// affect other nodes sharing the resource; surface 0 must hold a ShaderMaterial.
		_shaderMaterial = (ShaderMaterial)_disc.GetActiveMaterial(0).Duplicate(false);
		_disc.MaterialOverride = _shaderMaterial;
	}

	public override void _Process(double delta)
	{
		if (_shaderMaterial == null) return;
		float t = Time.GetTicksMsec() / 1000f;
		// The pulse swings between 1 - PulseAmount and 1 + PulseAmount; with the defaults that is
		// 0.75 to 1.25, repeating about every 4.2 seconds.
		float pulse = 1f + Mathf.Sin(t * PulseSpeed) * PulseAmount;
		_shaderMaterial.SetShaderParameter("u_pulse", pulse);
		_shaderMaterial.SetShaderParameter("base_color", Color);
	}

	public void ApplyRadius()
	{
		if (_disc == null) return;
		// Only X and Z scale, keeping thickness; a zero or negative Radius becomes 0.01.
		float r = Mathf.Max(Radius, 0.01f);
		_disc.Scale = new Vector3(_baseScale.X * r, _baseScale.Y, _baseScale.Z * r);
	}

	public void SetRadius(float radius)
	{
		Radius = radius;
		ApplyRadius();
	}
}
