/*
 * Pins a marker to the camera view's edge, pointing toward an off-screen target and showing its
 * distance. Each time Target is set, a coroutine starts that updates every frame until the target
 * is null, then destroys the marker.
 */
using System.Collections;
using UnityEngine;

public class OutScreenUI : MonoBehaviour {
    public SpriteRenderer IconDisplay;
    public Logo Lo;
    public TextMesh DistanceTM;
    public bool YOnly;
    public Transform target;
    Sprite icon;

    public Transform Target
    {
        get { return target; }
        set
        {
            target = value;
            StartCoroutine(FollowingTarget());
        }
    }

    public Sprite Icon
    {
        get { return icon; }
        set
        {
            icon = value;
            IconDisplay.sprite = value;
        }
    }

    IEnumerator FollowingTarget()
    {
        while (Target != null)
        {
            // Half-extents of the view, inset by 10 units, so the marker stays inside the screen
            // edge.
            float CamWidth = Camera.main.orthographicSize * Camera.main.aspect - 10;
            float CamHeight = Camera.main.orthographicSize - 10;
            Vector3 UIPosition = new Vector3(Mathf.Clamp(Target.position.x, Camera.main.transform.position.x - CamWidth, Camera.main.transform.position.x + CamWidth), Mathf.Clamp(Target.position.y, Camera.main.transform.position.y - CamHeight, Camera.main.transform.position.y + CamHeight), -5);
            Vector2 TargetDirection = UIPosition - Target.position;
            // With YOnly only the height counts, above or below the screen.
            float Distance = YOnly ? Mathf.Abs(TargetDirection.y) : TargetDirection.magnitude;
            // Within 1 unit, the target lies inside the inset area.
            if (Distance > 1)
            {
                Lo.SizeDestination = 1;
                float Angle = (Mathf.Atan2(TargetDirection.y, TargetDirection.x) * Mathf.Rad2Deg);
                transform.position = UIPosition;
                // TargetDirection runs from target to marker, so adding 180° turns the marker
                // toward the target while the icon stays upright.
                transform.rotation = Quaternion.Euler(Vector3.forward * (Angle + 180));
                IconDisplay.transform.rotation = Quaternion.identity;
                DistanceTM.text = Mathf.RoundToInt(Distance).ToString();
            }
            else
            {
                Lo.SizeDestination = 0; 
            }
            yield return null;
        }
        Destroy(gameObject);
    }
}
