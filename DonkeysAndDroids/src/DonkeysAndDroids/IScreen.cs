/*
 * Contract for screens: activation, input gating and handling of results animated through a tween.
 */
using Godot;
using FenveTro.Game.Execution.Results;

namespace DonkeysAndDroids
{
    public interface IScreen
    {
        void Deactivate();
        void EnableInputs();
        void DisableInputs();
        void Activate();
        bool HandleResult(Result result, Tween tween);
    }
}
