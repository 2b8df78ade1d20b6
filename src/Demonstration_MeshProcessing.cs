/*
 * For each object in g, builds an outline mesh from its mesh with MeshProcessor and shows it in a
 * new object that copies the source's position, rotation and scale and uses mat.
 */
using UnityEngine;

public class Demonstration_MeshProcessing : MonoBehaviour
{
    public GameObject[] g;
    public Material mat;

    // Start is called before the first frame update
    void Start()
    {
        foreach (GameObject go in g)
        {
            Mesh outlineMesh = go.GetComponent<MeshFilter>().mesh;
            Mesh projectedOutlineMesh = MeshProcessor.processForOutlineMesh(outlineMesh);

            GameObject goM = new GameObject();
            goM.transform.position = go.transform.position;
            goM.transform.rotation = go.transform.rotation;
            goM.transform.localScale = go.transform.localScale;
            goM.name = go.name + " processed outline";
            goM.AddComponent<MeshFilter>().mesh = projectedOutlineMesh;
            goM.AddComponent<MeshRenderer>().material = mat;
            // Width is divided by the source's x scale: scale 2 gives 0.025, scale 0.5 gives 0.1.
            goM.GetComponent<MeshRenderer>().material.SetFloat("_Width",0.05f/ go.transform.localScale.x);
        }
    }
}
