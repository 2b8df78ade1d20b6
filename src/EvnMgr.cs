/*
 * Tracks spawn points and queues snow-mark decal requests for moving objects. Each object gets a
 * new mark only after it has moved far enough from its last one. Clear moves every shown decal to
 * the hide list and forgets the last positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Google.Protobuf;

public class EvnMgr : MonoBehaviour {

    public GameObject ImpedimentRoot;
    public Transform birthPointRoot;
    public Rect rect;

    List<KeyValuePair<Vector4, Vector3>> decalRequests = new List<KeyValuePair<Vector4, Vector3>>();

    Dictionary<GameObject, float> showingDecalList = new Dictionary<GameObject, float>();
    List<GameObject> hideDecalList = new List<GameObject>();
    Dictionary<GameObject, Vector2> from = new Dictionary<GameObject, Vector2>();

    // Use this for initialization
    void Start () {
    }

	

    Vector2 birthPoint;
    public Vector3 RandomBirthPoint()
    {
        // Picks a random child, which needs at least one child since GetChild(0) throws otherwise,
        // and returns its x and z as (x, z, 0) through the Vector2 to Vector3 conversion.
        Vector3 pos = birthPointRoot.GetChild(UnityEngine.Random.Range(0, birthPointRoot.childCount)).position;
        birthPoint.x = pos.x;
        birthPoint.y = pos.z;
        return birthPoint;
    }

    public void MarkSnowAt(GameObject go, Vector2 position, Vector3 rotate, float radius)
    {
        if (radius <= 0) radius = 1;
        // The first call for an object always queues a mark; later calls queue one only after a
        // move of at least 0.2 × radius, so radius 5 needs 1 unit.
        if (!from.ContainsKey(go))
        {
            from.Add(go, position);
        }
        else if (Vector2.Distance(from[go], position) >= radius * 0.2f)
        {
            from[go] = position;
        }
        else
        {
            return;
        }
        decalRequests.Add(new KeyValuePair<Vector4, Vector3>(new Vector4(position.x , 0.1f, position.y, radius), rotate));
    }


    public void Clear()
    {
        foreach (var dic in showingDecalList)
        {
            hideDecalList.Add(dic.Key);
        }
        showingDecalList.Clear();
        from.Clear();
    }
}
