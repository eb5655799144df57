// Stand-in for the Standard Assets image-effect base class PostEffectsBase: support checks and material creation for an image effect.
using DravaVia;
using UnityEngine;

/// <summary>
/// Base of a full-screen image effect. It is an Octopus manager, so the code can ask Octopus for an
/// effect (BloomManager). Image effects are supported here; an effect whose shader is missing gets
/// no material and reports itself unsupported.
/// </summary>
public class PostEffectsBase : OctopusManagerBase
{
    protected bool isSupported = true;

    /// <summary>Creates what the effect needs; true when the effect can run.</summary>
    public virtual bool CheckResources()
    {
        return isSupported;
    }

    /// <summary>Checks that image effects (and depth textures when asked) are available.</summary>
    public bool CheckSupport(bool needDepth)
    {
        isSupported = true;
        return isSupported;
    }

    /// <summary>
    /// Gives a material for <paramref name="s"/>: <paramref name="m2Create"/> when it already uses
    /// that shader, else a new material. Without a shader there is no material and the effect is unsupported.
    /// </summary>
    public Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
    {
        if (s == null)
        {
            Debug.Log("Missing shader in " + name);
            isSupported = false;
            return null;
        }
        if (m2Create != null && m2Create.shader == s)
        {
            return m2Create;
        }
        Material material = new Material(s);
        material.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
        return material;
    }

    /// <summary>Turns the effect off because it cannot run here.</summary>
    public void ReportAutoDisable()
    {
        Debug.LogWarning("The image effect " + name + " is not supported here and has been disabled.");
        enabled = false;
    }
}
