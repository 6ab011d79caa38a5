/*
 * Base behaviour for pooled objects: a reuse hook, and deactivation instead of destruction.
 */
using UnityEngine;

public class PoolObject : MonoBehaviour
{
    public virtual void OnObjReuse() {

    }
    public virtual void Delete() {
        gameObject.SetActive(false);
    }

}
