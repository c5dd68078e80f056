[UnityEngine.ExecuteInEditMode]
public class Missing_ff61d1fd66510bc4b8b895dc2216048c : UnityEngine.MonoBehaviour
{
    void OnEnable()
    {
        #if UNITY_EDITOR
        UnityEditor.EditorUtility.SetDirty(gameObject);
        DestroyImmediate(this, true);
        UnityEditor.AssetDatabase.SaveAssets();
        #endif
    }
}
