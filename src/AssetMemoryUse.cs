/*
 * Resets AssetFinder on start, waits five seconds, then reads each public property of AssetFinder
 * through reflection with a null target and logs each value.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;

public class AssetMemoryUse : MonoBehaviour {

    void Start() {
        AssetFinder.Reset();
        StartCoroutine(loadAssets());
    }

    IEnumerator loadAssets() {

        yield return new WaitForSeconds(5);

        foreach (PropertyInfo pi in typeof(AssetFinder).GetProperties()) {
            var v = pi.GetValue(null, null);
            Debug.LogFormat("get AssetFinder.{0}", v.ToString());
        }
    }
}
