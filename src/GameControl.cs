/*
 * Runs the game session as one object that survives scene loads. It keeps the player list, drives
 * a global time multiplier and a game clock through GameTime, applies gravity by hand, removes
 * bodies that sink far below the water, and asks the tower for new stages as the camera climbs.
 * Awake starts three endless coroutines, spawns the first player and restores the saved best
 * height and name. Pause, death, restart and menu calls reset the same flags and screens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameControl : MonoBehaviour
{
    public static GameControl Control;

    public Color[] PlayerColors;
    public Sprite[] PlayerSeals;
    public Sprite[] PlayerIcons;

    public CameraMove CM;
    public Water WaterControl;
    float bestHeight;

    public GameObject CurrentBestLine;
    public TextMesh CurrentBestScore;

    public OutScreenUI OffScoreDisplay;
    public Sprite OffScreenScoreIcon;

    public UnityEngine.UI.Text PersonalBest;
    public UnityEngine.UI.InputField Monicker;

    /// <summary>
    /// Indexed by player number; a destroyed player's slot compares equal to null and is reused by
    /// AddNewPlayer.
    /// </summary>
    public List<Player> PLs = new List<Player>();
    /// <summary>
    /// Bodies that get scaled gravity and the below-water check; both passes walk it from the end.
    /// </summary>
    public List<Rigidbody2D> AllRBs = new List<Rigidbody2D>();
    public List<Shape> AllElectric = new List<Shape>();
    public List<ITimable> AllTimables = new List<ITimable>();

    Vector2 PlayerCenterVec;
    float PlayerCenterDistance;
    public GameObject PlayerPrefab;

    public int BoundsDistance = 400;
    public int BoundsSize = 200;

    /// <summary>
    /// Target for GameTime.GTime; change it through TimeAim, which starts the transition.
    /// </summary>
    [Range(0, 1)] float timeAim = 1f;
    public float Gravity = 9.81f;


    public bool IsPause = false;
    public bool IsPlayersDead = false;
    public GameObject ScreenPause;
    public GameObject ScreenDeath;

    bool IsTimeModulating = false;

    public GameObject OutScreenPrefab;


    public float BestHeight
    {
        get => bestHeight; set
        {
            bestHeight = value;
            // Moves the best-height line to the new y, then writes the rounded value into the
            // in-world label and the personal-best text.
            CurrentBestLine.transform.position = new Vector3(CurrentBestLine.transform.position.x, value, CurrentBestLine.transform.position.z);
            CurrentBestScore.text = "Best : " + Mathf.RoundToInt(value);
            PersonalBest.text = "Your best height is " + Mathf.RoundToInt(value).ToString() + " !";
        }
    }

    public float TimeAim
    {
        get => timeAim; set
        {
            // Every assignment, even of the current value, restarts the half-second transition
            // toward it.
            timeAim = value;
            ModulateTime();
        }
    }

    private void OnApplicationQuit()
    {
        PlayerPrefs.SetFloat("BestHeight", BestHeight);
    }

    private void Awake()
    {
        //Framrate máx por segundo
        Application.targetFrameRate = 60;

        // The first instance survives scene loads. A copy that arrives with a reloaded scene
        // destroys its own object and goes no further.
        if (Control == null)
        {
            DontDestroyOnLoad(this.gameObject);
            Control = this;
        }
        else if (Control != this)
        {
            Destroy(this.gameObject);
            return;
        }

        // Only the surviving instance gets here, since a duplicate returned above.
        StartCoroutine(TimeFlowing());
        StartCoroutine(GravityHandling());
        StartCoroutine(KillZ());

        TimeAim = 1;

        // Must run before the fallback below, which reads PLs[0].
        AddNewPlayer();

        if (PlayerPrefs.HasKey("BestHeight"))
            BestHeight = PlayerPrefs.GetFloat("BestHeight");
        else
            BestHeight = PLs[0].transform.position.y;

        
        if (PlayerPrefs.HasKey("Monicker"))
            Monicker.text = PlayerPrefs.GetString("Monicker");


        OffScoreDisplay = Instantiate(OutScreenPrefab).GetComponent<OutScreenUI>();
        OffScoreDisplay.Target = CurrentBestLine.transform;
        OffScoreDisplay.Icon = OffScreenScoreIcon;
    }

    public void SubmitScore()
    {
        // A blank or whitespace-only name turns the placeholder red and submits nothing.
        if(Monicker.text.Trim() == string.Empty)
        {
            Monicker.placeholder.color = Color.red;
            return;
        }

        // The rounded best height is submitted, and the name is stored for the next Awake.
        Highscores.AddNewHighscore(Monicker.text, Mathf.RoundToInt(BestHeight));
        PlayerPrefs.SetString("Monicker", Monicker.text);
    }

    private void Update()
    {
        // Stages are built once the camera passes stage height times two less than the tower
        // height, e.g. 20 × (10 − 2) = 160. Each trigger adds two stages, and a special one
        // whenever the height count is a multiple of five.
        if (CM.transform.position.y > TowerControl.Control.TowerStageHeight * (TowerControl.Control.TowerHeight - 2))
        {
            for (int i = 0; i < 2; i++)
            {
                if (TowerControl.Control.TowerHeight % 5 == 0)
                    TowerControl.Control.GenerateSpecialStage();
                else
                    TowerControl.Control.GenerateStage(TowerControl.Control.RandomStage);
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetButtonDown("Start"))
        {
            TogglePause();
        }

        if (Input.GetButtonDown("P1_Time"))
        {
            TimeAim = (TimeAim == 1f ? 0.1f : 1f);
        }
    }

    public void TogglePause()
    {
        // Ignored once players are dead, so the death screen cannot be paused over.
        if (!IsPlayersDead)
        {
            IsPause = !IsPause;
            // A zero time scale also halts ModulatingTime and TimeFlowing, which step by
            // deltaTime.
            Time.timeScale = (IsPause ? 0 : 1);
            ScreenPause.SetActive(IsPause);
        }

    }

    public void LauncheDeathScreen()
    {
        PlayerPrefs.SetFloat("BestHeight", BestHeight);

        Debug.Log("Launching Death");
        IsPlayersDead = true;
        ScreenDeath.SetActive(true);
    }

    public void RestartLevel()
    {
        // Shapes, the player list and camera targets are cleared before the reload because this
        // object outlives the scene.
        MeshGenerator.MG.MeshSlicer.DestroyAllShapes();
        PLs.Clear();
        CM.Target.Clear();

        IsPlayersDead = false;
        IsPause = false;
        ScreenDeath.SetActive(false);
        ScreenPause.SetActive(false);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        Time.timeScale = 1f;
    }

    public void GoToMainMenu()
    {
        Time.timeScale = 1f;
        MeshGenerator.MG.MeshSlicer.DestroyAllShapes();
        PLs.Clear();
        CM.Target.Clear();

        IsPlayersDead = false;
        IsPause = false;
        ScreenDeath.SetActive(false);
        ScreenPause.SetActive(false);
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Fills the first null slot in PLs or appends one; the slot index becomes the player number,
    /// which picks the icon. Even numbers spawn at x = -50 and odd ones at 50, 50 above the camera
    /// when reusing a slot and 30 when appending. E.g. with [p0, null] the new player becomes
    /// number 1 at x = 50.
    /// </summary>
    void AddNewPlayer()
    {
        GameObject TempObject = Instantiate(PlayerPrefab);
        Player TempPlayer = TempObject.GetComponent<Player>();

        Debug.Log(PLs.Count + " player spot already in use");
        if (PLs.Count != 0)
        {
            Debug.Log("finding an unused spot");
            for (int i = 0; i < PLs.Count; i++)
            {
                if (PLs[i] == null)
                {
                    Debug.Log(i);
                    PLs[i] = TempPlayer;
                    TempPlayer.PLNbr = i;
                    Control.CM.Target.Add(PLs[i].RB);
                    OutScreenUI TempoOut = Instantiate(OutScreenPrefab).GetComponent<OutScreenUI>();
                    TempoOut.Target = TempPlayer.transform;
                    TempoOut.Icon = PlayerIcons[TempPlayer.PLNbr];
                    TempPlayer.transform.position = new Vector3((TempPlayer.PLNbr % 2 == 0 ? -50 : 50), CM.transform.position.y + 50f, 0f);
                    return;
                }
            }
        }
        Debug.Log("No nnusedSpot, creating a new one");
        PLs.Add(TempPlayer);
        TempPlayer.PLNbr = PLs.Count - 1;
        Control.CM.Target.Add(TempPlayer.RB);
        OutScreenUI TempOut2 = Instantiate(OutScreenPrefab).GetComponent<OutScreenUI>();
        TempOut2.Target = TempPlayer.transform;
        TempOut2.Icon = PlayerIcons[TempPlayer.PLNbr];
        TempPlayer.transform.position = new Vector3((TempPlayer.PLNbr % 2 == 0 ? -50 : 50), CM.transform.position.y + 30f, 0f);
    }

    public void RemovePlayer(int IDX)
    {
        // Detaches the body from the camera and destroys the player, leaving its slot to read as
        // null.
        Control.CM.Target.Remove(PLs[IDX].RB);
        Destroy(PLs[IDX].gameObject);
        CheckAllPlayersDeath();
    }

    void CheckAllPlayersDeath()
    {
        // Schedules the death screen one second later on every removal, without counting the
        // remaining players.
        Invoke("LauncheDeathScreen", 1);
    }

    void ModulateTime()
    {
        // Stopping by name first lets a new target replace a transition still running.
        StopCoroutine("ModulatingTime");
        StartCoroutine("ModulatingTime");
    }

    /// <summary>
    /// Applies gravity once per physics step as an impulse of g × gravity scale × mass × fixed
    /// step, e.g. 9.81 × 1 × 2 × 0.02 ≈ 0.39. Players get it unscaled. Other registered bodies are
    /// multiplied by GTime, or by the lower of GTime and the shape's OTime, so at 0.1 that impulse
    /// is about 0.039.
    /// </summary>
    IEnumerator GravityHandling()
    {
        yield return new WaitForSeconds(.2f);
        while (true)
        {
            if (PLs.Count != 0) foreach (Player pl in PLs)
                {
                    if (pl != null)
                        pl.RB.AddForce(Vector2.down * Gravity * pl.RB.gravityScale * pl.RB.mass * Time.fixedDeltaTime, ForceMode2D.Impulse);
                }
            for (int i = AllRBs.Count - 1; i > -1; i--)
            {
                Shape TempShape = AllRBs[i].gameObject.GetComponent<Shape>();
                if (TempShape != null)
                {
                    AllRBs[i].AddForce(Vector2.down * Gravity * AllRBs[i].gravityScale * AllRBs[i].mass * Time.fixedDeltaTime * Mathf.Min(GameTime.GTime, TempShape.OTime), ForceMode2D.Impulse);
                }
                else
                {
                    AllRBs[i].AddForce(Vector2.down * Gravity * AllRBs[i].gravityScale * AllRBs[i].mass * Time.fixedDeltaTime * GameTime.GTime, ForceMode2D.Impulse);
                }
            }
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Once a second, each registered body more than 100 units below the water is handed to the
    /// slicer; walking backwards keeps indices valid if the list shrinks.
    /// </summary>
    IEnumerator KillZ()
    {
        while (true)
        {
            for (int i = AllRBs.Count - 1; i > -1; i--)
            {
                Shape TempShape = AllRBs[i].gameObject.GetComponent<Shape>();
                if (AllRBs[i].transform.position.y < WaterControl.transform.position.y - 100)
                {
                    MeshGenerator.MG.MeshSlicer.DestroyOneShape(TempShape);
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Lerps GTime from its starting value to TimeAim over 0.5 s of frame time, then snaps once
    /// within 0.1. From 1 to 0.1 the gap reaches 0.1 at about 89% of the span, near 0.44 s. Every
    /// step notifies all timables through the GTime setter.
    /// </summary>
    IEnumerator ModulatingTime()
    {
        IsTimeModulating = true;
        float TimeToChange = 0.5f;
        float InitGTime = GameTime.GTime;
        float T = 0;
        while (Mathf.Abs(GameTime.GTime - TimeAim) > 0.1f)
        {
            float TRatio = T / TimeToChange;
            GameTime.GTime = Mathf.Lerp(InitGTime, TimeAim, TRatio);
            T += Time.deltaTime;
            yield return null;
        }
        GameTime.GTime = TimeAim;
        IsTimeModulating = false;
    }

    /// <summary>
    /// Advances the game clock by frame time times GTime, so at 0.1 one second of play adds 0.1.
    /// </summary>
    IEnumerator TimeFlowing()
    {
        GameTime.GClock = 0;
        while (true)
        {
            GameTime.GClock += Time.deltaTime * GameTime.GTime;
            yield return null;
        }
    }
}
