/*
 * Shows an exported texture and name on a button by copying them into its child texture and label
 * nodes every frame.
 */
using Godot;

namespace DonkeysAndDroids;

public partial class Robot : Button
{
    [Export]
    public Texture2D Texture { get; set; }

    [Export]
    public string RobotName { get; set; } = "Robot";

    private Label m_Label;
    private TextureRect m_TextureRect;

    public override void _Ready()
    {
        m_TextureRect = GetNode<TextureRect>("%TextureRect");
        m_Label = GetNode<Label>("%Label");
    }

    /// <summary>
    /// The null checks skip any frame before _Ready has found the child nodes.
    /// </summary>
    public override void _Process(double delta)
    {
        if (m_TextureRect != null)
            m_TextureRect.Texture = Texture;

        if (m_Label != null)
            m_Label.Text = RobotName;
    }
}
