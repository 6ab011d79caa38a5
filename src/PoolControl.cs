/*
 * Keeps pools of deactivated copies of prefabs, keyed by the prefab's instance ID, in a single
 * instance that persists across scene loads. CreatePool must run for a prefab before ReuseObject,
 * which otherwise returns null. ReuseObject hands out instances in rotation by taking the queue's
 * head and putting it back at the tail. A pool of size N therefore returns the same object every N
 * calls, whether or not it is still in use. ObjInstance wraps each copy with its cached transform
 * and optional PoolObject hook.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class PoolControl : MonoBehaviour {
    public static PoolControl Control;

    private Dictionary<int, Queue<ObjInstance>> Pools = new Dictionary<int, Queue<ObjInstance>>();

    void Awake() {
        if (Control == null) {
            DontDestroyOnLoad(gameObject);
            Control = this;
        } else if (Control != this) {
            Destroy(gameObject);
        }
    }
    //use to precreate a pool
    public void CreatePool(GameObject Prefab, int PoolSize) {
        int PoolKey = Prefab.GetInstanceID();
        // A repeated call for the same prefab is ignored, so the first size stays.
        if (!Pools.ContainsKey(PoolKey)) {
            GameObject PoolHolder = new GameObject(Prefab.name + "Pool");
            PoolHolder.transform.parent = transform;
            Pools.Add(PoolKey, new Queue<ObjInstance>());

            for (int i = 0; i < PoolSize; i++) {
                ObjInstance newObject = new ObjInstance(Instantiate(Prefab));
                Pools[PoolKey].Enqueue(newObject);
                newObject.SetParent(PoolHolder.transform);
            }
        }
    }
    public GameObject ReuseObject(GameObject Prefab, Vector3 Position, Quaternion Rotation) {
        int PoolKey = Prefab.GetInstanceID();
        if (Pools.ContainsKey(PoolKey)) {
            // With a pool of size 0 the queue is empty and Dequeue throws.
            ObjInstance ObjToReuse = Pools[PoolKey].Dequeue();
            Pools[PoolKey].Enqueue(ObjToReuse);

            ObjToReuse.Reuse(Position, Rotation);
            return ObjToReuse.gameObject;
        }
        return null;
    }

    public class ObjInstance {
        public GameObject gameObject;
        Transform transform;
        bool HasPoolObject;
        PoolObject poolObjectScript;
        public ObjInstance(GameObject ObjInstance) {
            gameObject = ObjInstance;
            transform = ObjInstance.transform;
            gameObject.SetActive(false);
            if (gameObject.GetComponent<PoolObject>()) {
                HasPoolObject = true;
                poolObjectScript = ObjInstance.GetComponent<PoolObject>();
            }
        }
        public void Reuse(Vector3 Position, Quaternion Rotation) {
            gameObject.SetActive(true);
            transform.position = Position;
            transform.rotation = Rotation;
            if (HasPoolObject) {
                poolObjectScript.OnObjReuse();
            }
        }
        public void SetParent(Transform Parent) {
            transform.parent = Parent;
        }
    }

}
