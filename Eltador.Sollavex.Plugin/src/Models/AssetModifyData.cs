using GlmSharp;
using System;

namespace Eltador.Sollavex.Plugin.Models;

/// <summary>
/// Sollavex object scaling method.
/// </summary>
public enum ScaleMethod
{
    /// <summary>
    /// Object has no scaling parameters.
    /// </summary>
    None,

    /// <summary>
    /// Symmetrical scaling.
    /// </summary>
    Symmetric,

    /// <summary>
    /// Asymmetrical scaling.
    /// </summary>
    Asymmetric,
}

/// <summary>
/// Sollavex asset scaling method and factor.
/// </summary>
public record AssetScalingData(ScaleMethod ScaleMethod, dvec3 Scale)
{
    /// <summary>
    /// A scale of ones keeps transforms unchanged when an asset has no scaling parameters.
    /// </summary>
    public static AssetScalingData None => new AssetScalingData(ScaleMethod.None, dvec3.Ones);

    /// <summary>
    /// Uses the factor on all three axes, so Symmetric(2) gives a scale of (2, 2, 2).
    /// </summary>
    public static AssetScalingData Symmetric(double symmetricFactor) => new AssetScalingData(ScaleMethod.Symmetric, new(symmetricFactor));
    /// <summary>
    /// Stores the vector as given; nothing here checks for zero or negative components.
    /// </summary>
    public static AssetScalingData Asymmetric(dvec3 scale) => new AssetScalingData(ScaleMethod.Asymmetric, scale);
}

/// <summary>
/// Sollavex asset (library/placed object/texture/bitmap/material) modification data.
/// </summary>
/// <param name="Transform">Asset transformation.</param>
/// <param name="ScalingData">Asset scaling.</param>
/// <param name="ParametricOptionsData">JSON data containing asset options.</param>
public record AssetModifyData(dmat4 Transform, AssetScalingData ScalingData, string ParametricOptionsData);
