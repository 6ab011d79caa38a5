/*
 * Full-screen two-pass effect: the camera image goes through the light material into an
 * intermediate texture, with desaturation set from GameTime.GTime. The result then goes through
 * the displacement material to the output.
 */
using UnityEngine;

public class PostEffect : MonoBehaviour {

    public Material PostFXLight;
    public Material PostFXDisplacement;
    private RenderTexture intermediateRT;

    private void Awake()
    {
        // Created once at screen size with no depth buffer, and released in OnDestroy.
        intermediateRT = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.Default);
    }

    private void OnDestroy()
    {
        Destroy(intermediateRT);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        PostFXLight.SetFloat("_Desaturation", GameTime.GTime);
        Graphics.Blit(source, intermediateRT, PostFXLight); // apply PostFXLight as a postprocessing effect on rt
        Graphics.Blit(intermediateRT, destination, PostFXDisplacement); // draw rt to the screen
    }
}
