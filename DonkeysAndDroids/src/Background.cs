/*
 * Each frame, keeps the dust particle emitter centred and spread over the control's current size,
 * so it follows resizing; the child nodes' materials are looked up once at ready.
 */
using Godot;

public partial class Background : Control
{
    private GpuParticles2D m_Particles;
    private ParticleProcessMaterial m_ParticlesProcess;
    private ShaderMaterial m_SwirlMaterial;

    public override void _Ready()
    {
        ColorRect rect = GetNode<ColorRect>("SwirlRect");
        m_SwirlMaterial = rect.Material as ShaderMaterial;

        m_Particles = GetNode<GpuParticles2D>("DustParticles");
        m_ParticlesProcess = m_Particles.ProcessMaterial as ParticleProcessMaterial;
    }

    public override void _Process(double delta)
    {
        m_Particles.Position = Size / 2f;
        // Box extents are half-sizes, so an 800x600 control gives extents of 400x300 around the
        // centre, covering the whole rect.
        m_ParticlesProcess.EmissionBoxExtents = new Vector3(Size.X / 2f, Size.Y / 2f, 1f);

        Refresh();
    }

    public void Refresh()
    {

    }
}
