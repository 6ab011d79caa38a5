using UnityEngine;

/// <summary>
/// Persistent singleton owning the pooled puffs and displacement rings.
/// </summary>
public class FXControl : MonoBehaviour
{
    public static FXControl Control;

    public GameObject PuffPrefab;
    public GameObject RingPrefab;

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

        PoolControl.Control.CreatePool(PuffPrefab, 50);
        PoolControl.Control.CreatePool(RingPrefab, 20);
    }

    public void CreatePuff(Vector3 Position, float Size, Color PuffColor)
    {
        Play(PuffPrefab, Position, Size).MR.material.color = PuffColor;
    }

    /// <summary>
    /// The ring keeps its prefab's own colour.
    /// </summary>
    public void CreateDisplacementRing(Vector3 Position, float Size)
    {
        Play(RingPrefab, Position, Size);
    }

    SmokePuff Play(GameObject Prefab, Vector3 Position, float Size)
    {
        SmokePuff Puff = PoolControl.Control.ReuseObject(Prefab, Position, Quaternion.identity).GetComponent<SmokePuff>();
        Puff.transform.localScale = Vector3.one * Size;
        // Setting the duration restarts the animation from the new scale; the pooled copy's
        // first run ended when it was parked.
        Puff.AnmTime = Puff.AnmTime;
        return Puff;
    }
}
