// Stand-in for the UnityPooler package (GameObjectPool): written from what this game's scripts call, not the
// package's source. Pooled copies wait inactive; destroyed copies are skipped.
using System.Collections.Generic;
using UnityEngine;

namespace UnityPooler {
    public static class GameObjectPool {
        static readonly Dictionary<GameObject, Stack<GameObject>> free = new Dictionary<GameObject, Stack<GameObject>>();
        static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

        static Stack<GameObject> Free(GameObject prefab) {
            Stack<GameObject> stack;
            if (!free.TryGetValue(prefab, out stack)) free[prefab] = stack = new Stack<GameObject>();
            return stack;
        }

        public static void PopulatePool(GameObject prefab, int count) {
            for (int i = 0; i < count; i++) {
                GameObject copy = Object.Instantiate(prefab);
                prefabOf[copy] = prefab;
                copy.SetActive(false);
                Free(prefab).Push(copy);
            }
        }

        public static GameObject Get(GameObject prefab) {
            Stack<GameObject> stack = Free(prefab);
            GameObject copy = null;
            while (copy == null && stack.Count > 0) copy = stack.Pop();
            if (copy == null) {
                copy = Object.Instantiate(prefab);
                prefabOf[copy] = prefab;
            }
            copy.SetActive(true);
            return copy;
        }

        public static void Release(GameObject obj) {
            GameObject prefab;
            if (!prefabOf.TryGetValue(obj, out prefab)) {
                Object.Destroy(obj);
                return;
            }
            obj.SetActive(false);
            if (!Free(prefab).Contains(obj)) Free(prefab).Push(obj);
        }
    }
}
