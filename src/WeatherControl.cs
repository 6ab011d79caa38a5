/*
 * Keeps one persistent weather controller across scenes. Awake builds two 256×1 colour ramps from
 * the colour arrays. It then stacks one background object per texture at increasing depth, tinting
 * each from the ramps. Start prepares a pool of lightning objects. Update scrolls a wind material
 * and spawns lightning on a key press.
 */
using UnityEngine;

public class WeatherControl : MonoBehaviour
{
    public static WeatherControl Control;

    public Color[] MainColors;
    public Color[] SecondaryColors;

    public Texture2D MainColorLUT;
    public Texture2D SecondaryColorLUT;

    public Texture2D[] BackgroundTextures;
    public MeshRenderer[] BackgroundMRs;

    public GameObject BackgroundPrefab;
    public GameObject LightningPrefab;
  
    public Camera LightCamera;

    public Material WindMat;
    public float WindOffset;

    void Awake()
    {
        if (Control == null)
        {
            DontDestroyOnLoad(gameObject);
            Control = this;
        }
        else if (Control != this)
        {
            Destroy(gameObject);
            return;
        }

        MainColorLUT = GenerateLUT(MainColors);
        SecondaryColorLUT = GenerateLUT(SecondaryColors);
        // GenerateBackground reads both ramps, so they must be built first.
        GenerateBackground();

        // A lerp factor of 1 yields Color.clear.
        LightCamera.backgroundColor = Color.Lerp(Color.white, Color.clear, 1f);
    }


    void Start()
    {
        // Pool creation waits for Start, which runs after every object's Awake.
        PoolControl.Control.CreatePool(LightningPrefab, 50);
    }

    void Update()
    {
        WindMat.SetFloat("_XOffset", GameTime.GClock * 0.2f);

        if(Input.GetKeyDown(KeyCode.L))
        {
            Debug.Log("Launch Lightning");
            PoolControl.Control.ReuseObject(LightningPrefab, (Vector2)Camera.main.transform.position + Vector2.up * 150f, Quaternion.identity);
            PoolControl.Control.ReuseObject(LightningPrefab, (Vector2)Camera.main.transform.position + Vector2.up * 150f, Quaternion.identity);
        }
    }

    void GenerateBackground()
    {
        BackgroundMRs = new MeshRenderer[BackgroundTextures.Length];
        for (int i = 0; i < BackgroundMRs.Length; i++)
        {
            // Layer i samples the ramp in proportion to its position in the stack. With 3
            // textures, the columns are 0, 128 (127.5 rounds to even) and 255. At least two
            // textures are needed for the divisor.
            int TexIndex = Mathf.RoundToInt(i / (float)(BackgroundMRs.Length - 1) * (MainColorLUT.width - 1));
            Debug.Log(TexIndex);
            Debug.Log(TexIndex + " " + MainColorLUT.GetPixel(TexIndex, 0));
            GameObject New = Instantiate(BackgroundPrefab);
            // Each later texture sits one unit farther along z, starting at 10.
            New.transform.position = Vector3.zero + Vector3.forward * (10 + i);
            BackgroundMRs[i] = New.GetComponent<MeshRenderer>();

            BackgroundMRs[i].material.SetColor("_MainColor", MainColorLUT.GetPixel(TexIndex, 0));
            BackgroundMRs[i].material.SetColor("_SecondaryColor", SecondaryColorLUT.GetPixel(TexIndex, 0));
            BackgroundMRs[i].material.mainTexture = BackgroundTextures[i];
        }
    }

    Texture2D GenerateLUT(Color[] Colors)
    {
        Texture2D NewLUT = new Texture2D(256, 1, TextureFormat.RGB24, false);
        NewLUT.wrapMode = TextureWrapMode.Clamp;

        for (int i = 0; i < NewLUT.width; i++)
        {
            // Each pixel is placed in colour-array space and blended between the two nearest
            // colours. With 3 colours, pixel 128 gives exactly Colors[1], and pixel 255 gives
            // 1.992, a 99% blend toward Colors[2]. Because Index stays below Length - 1, Floored +
            // 1 stays in range, provided there are at least two colours.
            float Index = (i / (float)NewLUT.width) * (Colors.Length - 1);
            int Floored = Mathf.RoundToInt(Mathf.Floor(Index));
            float RestTime = Index % 1f;
            NewLUT.SetPixel(i, 0, Color.Lerp(Colors[Floored], Colors[Floored + 1], RestTime));
        }
        // Apply commits the set pixels to the texture.
        NewLUT.Apply();
        return NewLUT;
    }
}
