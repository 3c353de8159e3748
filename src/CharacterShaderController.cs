using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches a character's materials to a dissolve or freeze shader and animates one float between 0
/// and 1. Reversing restores the shaders recorded at Start. Only one transition runs at a time.
/// </summary>
public class CharacterShaderController : MonoBehaviour
{

    #region Variables

    [Header("Dissolve")]
    [SerializeField] Shader dissolveShader;
    private float _dissolveDuration = 2f;
    public float dissolveDuration { get { return _dissolveDuration; } }

    [Header("Freezing")]
    [SerializeField] Shader freezeShader;
    private float _freezeDuration = 8f;
    public float freezeDuration { get { return _freezeDuration; } }

    [Header("Debug")]
    [SerializeField, ReadOnly] float currentTransitionValue;
    [SerializeField, ReadOnly] bool hasTransitioned;
    
    /// <summary>
    /// Starting empty lets Reset before Start loop over nothing.
    /// </summary>
    Material[] materials = new Material[0];
    SkinnedMeshRenderer smr;
    Shader[] defaultShaders;
   

    IEnumerator changeShaderCo;

    public enum ShaderType { dissolve=0, freeze=1};

    #endregion



    // Start is called before the first frame update
    void Start()
    {
        // Renderer.materials returns per-renderer instances, so shader swaps affect only this
        // character.
        smr = GetComponent<SkinnedMeshRenderer>();
        if (smr)
            materials = smr.materials;
        else
            materials = GetComponent<MeshRenderer>().materials;

        // Index-aligned with materials; the reverse fade and Reset restore shaders from here.
        defaultShaders = new Shader[materials.Length];
        for (int i = 0; i < materials.Length; i++)
        {
            defaultShaders[i] = materials[i].shader;
        }
    }



    #region Disolve + Freeze

    public void ToggleDissolve(bool dissolveOut = true)
    {
        // if we are already transitioning, stop for now
        if (changeShaderCo != null)
            StopCoroutine(changeShaderCo);

        // no coroutines on inactive objects, should only transition on active targets
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // otherwise throw an error and return
        if (dissolveShader == null)
        {
            Debug.LogError("Trying to dissolve object without dissolve shader: " + this.gameObject);
            return;

        }
        // start the transition in the required direction
        changeShaderCo = ChangeShader(dissolveOut, ShaderType.dissolve);
        StartCoroutine(changeShaderCo);
    }

    /// <summary>
    /// When toNewShaderEffect is true the value runs from 0 to 1 on the effect shader. When false
    /// it runs from 1 to 0 and then restores the default shaders. Dissolve drives _DissValue and
    /// freeze drives _Strength.
    /// </summary>
    IEnumerator ChangeShader( bool toNewShaderEffect, ShaderType toShader = ShaderType.dissolve)
    {
        float duration = dissolveDuration;
        Shader shader = dissolveShader;

        if (toShader == ShaderType.freeze)
        {
            duration = freezeDuration;
            shader = freezeShader;
        }

        // transitioning to the NEW shader
        if (toNewShaderEffect)
        {
           
            // hasTransitioned lets Reset skip characters that were never changed.
            hasTransitioned = true;
            currentTransitionValue = 0f;

            // switch to dissolving shader
            for (int i = 0; i < materials.Length; i++)
            {
                // check its not already the same shader
                if (materials[i].shader != shader)
                {
                    // set the needed shader
                    materials[i].shader = shader;
                }

                // cache the material properties so materials dont appear black
                Color baseColor = materials[i].color;
                Texture baseTexture = materials[i].mainTexture;
                // The effect shaders use other property names, so the original values are copied
                // across to _MainTexture, _NormalMap, _MetallicMap and _Color.
                Texture normalMap = materials[i].GetTexture("_BumpMap");
                Texture metallicMap = materials[i].GetTexture("_MetallicGlossMap");

                // set the cached material properties
                materials[i].SetTexture("_MainTexture", baseTexture);
                materials[i].SetTexture("_NormalMap", normalMap);
                materials[i].SetTexture("_MetallicMap", metallicMap);
                materials[i].SetColor("_Color", baseColor);

                // AND artificially make the base color black if needed to ensure a dissolve colour can be seen 
                // (basically mask emmissive materials when dissolve is enabled)
                if (toShader == ShaderType.dissolve)
                {
                    // Only a white base colour is swapped to black here.
                    if (baseColor == Color.white)
                        materials[i].SetColor("_Color", Color.black);
                }
                //AND artificially make the base color white if needed to ensure a solid freeze color can be seen 
                else if(toShader == ShaderType.freeze)
                {
                    // Only a black base colour is swapped to white here.
                    if (baseColor == Color.black)
                        materials[i].SetColor("_Color", Color.white);
                }
            }

            // transition out the dissolve
            while (currentTransitionValue < 1f)
            {
                // With a 2 second dissolve at 60 fps the value gains about 0.0083 per frame, about
                // 120 frames. The last value written can pass 1 by less than one step.
                currentTransitionValue += Time.deltaTime / duration;

                // set the shader
                for (int i = 0; i < materials.Length; i++)
                {
                    if (toShader == ShaderType.dissolve)
                    {
                        materials[i].SetFloat("_DissValue", currentTransitionValue);
                    }
                    else if (toShader == ShaderType.freeze)
                    {
                        materials[i].SetFloat("_Strength", currentTransitionValue);
                    }
                }
                yield return null;
            }
        }
        // transitioning BACK to the ORIGINAL shader
        else
        {

            // check if we actually need to toggle
            bool toggle = true;
            // toggle stays true only when every material already uses its default shader; then
            // nothing runs.
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].shader != defaultShaders[i])
                {
                    toggle = false;
                    break;
                }
            }


            if (!toggle)
            {
                hasTransitioned = true;
                // The reverse always starts from 1, whatever value the forward fade had reached.
                currentTransitionValue = 1f;

                // transition in
                while (currentTransitionValue > 0f)
                {
                    currentTransitionValue -= Time.deltaTime / duration;

                    // set the shader
                    for (int i = 0; i < materials.Length; i++)
                    {
                        // This forces the requested effect's shader. Reversing a dissolve while
                        // frozen therefore fades through the dissolve shader.
                        if (materials[i].shader != shader)
                        {
                            materials[i].shader = shader;
                        }

                        if (toShader == ShaderType.dissolve)
                        {
                            materials[i].SetFloat("_DissValue", currentTransitionValue);
                        }
                        else if (toShader == ShaderType.freeze)
                        {
                            materials[i].SetFloat("_Strength", currentTransitionValue);
                        }
                    }
                    yield return null;
                }

                // and reset the shader at the end
                for (int i = 0; i < materials.Length; i++)
                {
                    // Once the value reaches 0, the original shaders come back.
                    if (materials[i].shader != defaultShaders[i])
                        materials[i].shader = defaultShaders[i];
                }
            }
        }
    }

    public void ToggleFreeze(bool freeze = true)
    {
        // if we are already transitioning, stop for now
        if (changeShaderCo != null)
            StopCoroutine(changeShaderCo);

        // no coroutines on inactive objects, should only transition on active targets
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // otherwise throw an error and return
        if (freezeShader == null)
        {
            Debug.LogError("Trying to freeze object without freeze shader: " + this.gameObject);
            return;

        }
        // start the transition in the required direction
        changeShaderCo = ChangeShader(freeze, ShaderType.freeze);
        StartCoroutine(changeShaderCo);
    }

    #endregion



    /// <summary>
    /// Unity also calls a method named Reset when the component is reset in the editor. It swaps
    /// shaders back at once, with no fade, and leaves any running coroutine alone.
    /// </summary>
    public void Reset()
    {
        if (!hasTransitioned)
            return;

        currentTransitionValue = 0f;
        if (materials != null && materials.Length > 0)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].SetFloat("_DissValue", 0f);
                materials[i].shader = defaultShaders[i];
            }
        }
    }

    private void OnApplicationQuit()
    {
        // Puts the default shaders back when play ends.
        Reset();
    }
}
