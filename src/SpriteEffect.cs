using UnityEngine;
using Utage;
using CALTADEX.GarmeVioExt;

/// <summary>
/// Base of the effects the scenario puts on a sprite (see SpriteEffectDataManager).
/// </summary>
public abstract class SpriteEffect : MonoBehaviour
{
    // The component of that type on this object, added when missing.
    protected T Need<T>() where T : Component
    {
        T comp = GetComponent<T>();
        return (comp != null) ? comp : gameObject.AddComponent<T>();
    }
}

/// <summary>
/// A sprite effect with an amount, Strength, from 0 (none) to 1 (full).
/// </summary>
public abstract class SpriteEffectStrength : SpriteEffect, IImageEffectStrength
{
    float strength;

    public float Strength
    {
        get { return strength; }
        set
        {
            strength = Mathf.Clamp01(value);
            Apply(strength);
        }
    }

    protected abstract void Apply(float amount);
}

/// <summary>
/// Squashes the sprite: its height shrinks by the amount from the scale it had.
/// </summary>
public class CompressionEffect : SpriteEffectStrength
{
    Vector3 scale;

    void Awake()
    {
        scale = transform.localScale;
    }

    protected override void Apply(float amount)
    {
        transform.localScale = new Vector3(scale.x, scale.y * (1 - amount), scale.z);
    }
}

/// <summary>
/// Dissolves the sprite through a DestroyedFX on it.
/// </summary>
public class DestroyedEffect : SpriteEffectStrength
{
    protected override void Apply(float amount)
    {
        Need<DestroyedFX>().Destroyed = amount;
    }
}

/// <summary>
/// Rocks the sprite with a TiltDown on it.
/// </summary>
public class TiltDownEffect : SpriteEffect
{
    void OnEnable()
    {
        Need<TiltDown>().enabled = true;
    }
}
