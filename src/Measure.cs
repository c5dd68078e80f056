using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Runs in the editor, so the distance in WorkVectorPos updates without play mode.
/// </summary>
[ExecuteInEditMode]
public class Measure : MonoBehaviour {

  public float WorkVectorPos;
  public GameObject otherMeasure;

#if UNITY_EDITOR
  [MenuItem("CustomTools/MeasureDistanceTool")]
#endif
  static void MeasureDistance() {
    // Removes the previous pair by name, then creates two objects that point at each other.
    GameObject g = GameObject.Find("MeasureObject1");
    DestroyImmediate(g);
    g = GameObject.Find("MeasureObject2");
    DestroyImmediate(g);
    GameObject first = new GameObject("MeasureObject1");
    GameObject second = new GameObject("MeasureObject2");
    Measure measure = first.AddComponent<Measure>();
    measure.otherMeasure = second;
    Measure measure1 = second.AddComponent<Measure>();
    measure1.otherMeasure = first;
  }


  void Update() {
    if (otherMeasure != null)
      WorkVectorPos = Vector3.Distance(transform.position, otherMeasure.transform.position);
  }

}
