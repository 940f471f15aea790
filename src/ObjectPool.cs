using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of prefabs: Recycle deactivates an instance and keeps it for the next Spawn of
/// the same prefab; Spawn instantiates when no kept instance is left. Instances destroyed meanwhile
/// (they compare equal to null) are dropped, not reused.
/// </summary>
public static class ObjectPool {
	// Keyed by reference: a destroyed object compares equal to null, so the default comparer would
	// not tell destroyed objects apart.
	private static Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);
	private static Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);

	/// <summary>
	/// Makes the prefab's pool if needed and fills it with inactive instances up to initialSize.
	/// </summary>
	public static void CreatePool(this GameObject prefab, int initialSize) {
		List<GameObject> list = PoolOf(prefab);
		list.RemoveAll(obj => obj == null);
		while (list.Count < initialSize) {
			GameObject obj = UnityEngine.Object.Instantiate(prefab);
			obj.SetActive(false);
			list.Add(obj);
		}
	}

	public static GameObject Spawn(this GameObject prefab) {
		return Spawn(prefab, null, prefab.transform.localPosition);
	}

	/// <summary>
	/// Returns an active instance under parent at the local position; a prefab's pool is made at its
	/// first spawn if CreatePool did not make it.
	/// </summary>
	public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 position) {
		List<GameObject> list = PoolOf(prefab);
		GameObject obj = null;
		while (obj == null && list.Count > 0) {
			obj = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}
		if (obj == null) {
			obj = UnityEngine.Object.Instantiate(prefab, parent);
		} else {
			obj.transform.SetParent(parent, false);
		}
		obj.transform.localPosition = position;
		obj.transform.localRotation = prefab.transform.localRotation;
		obj.SetActive(true);
		spawnedObjects[obj] = prefab;
		return obj;
	}

	private static List<GameObject> PoolOf(GameObject prefab) {
		List<GameObject> list;
		if (!pooledObjects.TryGetValue(prefab, out list)) {
			list = new List<GameObject>();
			pooledObjects.Add(prefab, list);
		}
		return list;
	}

	/// <summary>
	/// Deactivates a spawned instance and keeps it for its prefab's next Spawn; an object that came
	/// from no pool is destroyed.
	/// </summary>
	public static void Recycle(this GameObject obj) {
		GameObject prefab;
		if (spawnedObjects.TryGetValue(obj, out prefab)) {
			spawnedObjects.Remove(obj);
			obj.SetActive(false);
			obj.transform.SetParent(null, false);
			pooledObjects[prefab].Add(obj);
		} else {
			UnityEngine.Object.Destroy(obj);
		}
	}
}
