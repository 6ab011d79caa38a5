/*
 * A pooled 2D projectile moves along its local right axis at Speed units per second. Touching a
 * dashing Player turns it, gives it that player's color and freezes it for the player's remaining
 * dash time, while touching any non-player collider sends it to Delete.
 */
using UnityEngine;
using System.Collections;

public class Bullet : PoolObject 
{
    public Transform Target;
    Player LastPlayerTouched;
    SpriteRenderer BulletSp;
    Color bulletColor;
    public Color BulletColor 
    {
        get 
        {
            return bulletColor;
        }
        set 
        {
            // Sets both the field and the sprite, so BulletSp must already be fetched by Awake.
            bulletColor = value;
            BulletSp.color = value;
        }
    }
    public int Speed = 10;
    int InitSpeed;

    void Awake()
    {
        BulletSp = gameObject.GetComponent<SpriteRenderer>();
        InitSpeed = Speed;
    }
    void Update()
    {
        transform.Translate(Vector3.right * Time.deltaTime * Speed);
    }

    void OnTriggerEnter2D(Collider2D Col)
    {

        if (Col.gameObject.GetComponent<Player>())
        {
            LastPlayerTouched = Col.gameObject.GetComponent<Player>();
            if (LastPlayerTouched.Dashing)
            {
                // Faces half the dash direction's angle: for example, velocity (0, 1) is 90
                // degrees, so the bullet turns to 45.
                transform.rotation = Quaternion.AngleAxis((Mathf.Atan2(LastPlayerTouched.RB.velocity.y, LastPlayerTouched.RB.velocity.x) * Mathf.Rad2Deg) / 2, Vector3.forward);
                BulletColor = LastPlayerTouched.PlayerColor;
                StartCoroutine(StandStill(LastPlayerTouched.TimeBeforeDashEnd));
            }
        }
        else
        {
            Delete();
        }
    }

    public IEnumerator StandStill(float T)
    {
        Speed = 0;
        yield return new WaitForSeconds(T);
        // Restores the speed captured in Awake, so a second overlapping StandStill started
        // meanwhile is cut short when the first one ends.
        Speed = InitSpeed;
    }

    public override void OnObjReuse()
    {
        BulletSp.color = Color.white;
    }
        
}
