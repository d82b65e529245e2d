/*
 * Instantiates a prefab as a child of this object at a local offset and scale, either when Spawn
 * is called or on its own spawnDelay seconds after Start.
 */
using UnityEngine;
using System.Collections;


    public class SpawnPrefab : MonoBehaviour
    {
        public GameObject prefab;

        public Vector3 offset = Vector3.zero;
        public Vector3 scale = Vector3.one;

        public bool shouldSpawnAfterDelay = false;
        public float spawnDelay;

        void Start()
        {
            if (shouldSpawnAfterDelay)
            {
                StartCoroutine(SpawnAfterDelay());
            }
        }

        private IEnumerator SpawnAfterDelay()
        {
            yield return new WaitForSeconds(spawnDelay);
            Spawn();
        }

        /// <summary>
        /// A null prefab does nothing; SetActive(true) makes the copy active even if the prefab was
        /// saved inactive.
        /// </summary>
        public void Spawn()
        {
            if (prefab == null)
                return;

            GameObject obj = (GameObject)Instantiate(prefab);
            obj.transform.SetParent(transform);
            obj.transform.localPosition = offset;
            obj.transform.localScale = scale;
            obj.SetActive(true);
        }
    }
