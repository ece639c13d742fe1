using UnityEngine;
using Utage;

/// <summary>
/// Scenario command that puts an effect on a sprite: Arg1 the target, Arg2 the effect
/// (Compression, Destroyed or TiltDown), Arg3 an animation (optional), Arg4 the time in seconds
/// (optional).
/// </summary>
public class AdvCommandSpriteEffectBase : AdvCommand
{
    public string Target { get; private set; }
    public string ImageEffectType { get; private set; }
    public string AnimationName { get; private set; }
    public float Time { get; private set; }

    public AdvCommandSpriteEffectBase(StringGridRow row) : base(row)
    {
        Target = ParseCell<string>(AdvColumnName.Arg1);
        ImageEffectType = ParseCell<string>(AdvColumnName.Arg2);
        AnimationName = ParseCellOptional<string>(AdvColumnName.Arg3, "");
        Time = ParseCellOptional<float>(AdvColumnName.Arg4, 0.2f);
    }

    // Records the effect, so a save keeps it, and starts it.
    public override void DoCommand(AdvEngine engine)
    {
        SpriteEffectDataManager manager = engine.GetComponentInChildren<SpriteEffectDataManager>();
        if (manager == null)
        {
            Debug.LogError("[AdvCommandSpriteEffectBase] no SpriteEffectDataManager on the engine");
            return;
        }
        manager.OpenEffect(this);
        manager.StartEffect();
    }
}
