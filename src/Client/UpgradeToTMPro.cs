 using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Seltalia.Client{

/// <summary>
/// Holds at most one usable text component, new or old, and forwards every call to whichever is
/// set. The new one wins when both are present.
/// </summary>
public struct UpgradeToTMPro{
	Text textOld;	//either this
	TextMeshProUGUI textNew;//or this
	
	/// <summary>
	/// Initializes a new instance of the <see cref="Seltalia.Client.UpgradeToTMPro"/> struct.
	/// </summary>
	public UpgradeToTMPro(Object o){
		textOld = o as Text;
		textNew = o as TextMeshProUGUI;
	}
	
	public Object textObject{
		// Prefers the new component, matching the accessors below.
		get{ return 
			(textNew as Object) ??
			(textOld as Object);
		}
	}
	
	
	/// <summary>
	/// Gets a UpgradeToTMPro from the specified GameObject.
	/// </summary>
	public static UpgradeToTMPro FromGameObject(GameObject go){
		return new UpgradeToTMPro() { 
			textOld = go.GetComponent<Text>(),
			textNew = go.GetComponent<TextMeshProUGUI>()
		};
	}
	
	/// <summary>
	/// Gets the ugToTMP text type, or adds the new TextMeshPro component if one isn't found.
	/// </summary>
	public static UpgradeToTMPro GetOrAdd(GameObject go){
		var ret = new UpgradeToTMPro() { 
			textOld = go.GetComponent<Text>(),
			textNew = go.GetComponent<TextMeshProUGUI>()
		};
		// Both found on one object: keep only the new one so every accessor sends calls to a
		// single component.
		if(ret.textNew != null){
			ret.textOld = null;//don't allow both
			return ret;
		}
		if(ret.textOld != null)
			return ret;
		
		// Neither found, so add the new component rather than the old.
		ret.textNew = go.AddComponent<TextMeshProUGUI>();
		return ret;
	}
	
	/// <summary>
	/// Same as FromGameObject, but it checks children. If both old and new are found it uses the one closest to the GO.
	/// </summary>
	public static UpgradeToTMPro FromGameObjectChildren(GameObject go){
		var ret = new UpgradeToTMPro() { 
			textOld = go.GetComponentInChildren<Text>(),
			textNew = go.GetComponentInChildren<TextMeshProUGUI>()
		};
		// Both found somewhere below: keep the one with the smaller depth, and on a tie keep the
		// new one.
		if(ret.textOld != null && ret.textNew != null){
			if(ret.textOld.depth < ret.textNew.depth)
				ret.textNew = null;
			else
				ret.textOld = null;
		}
		return ret;
	}
	
	/// <summary>
	/// Same as FromGameObject, but it checks parents up the tree. If both old and new are found it uses the one closest to the GO.
	/// </summary>
	public static UpgradeToTMPro FromGameObjectParent(GameObject go){
		var ret = new UpgradeToTMPro() { 
			textOld = go.GetComponentInParent<Text>(),
			textNew = go.GetComponentInParent<TextMeshProUGUI>()
		};
		// Both found above: keep the one with the larger depth, and on a tie keep the new one.
		if(ret.textOld != null && ret.textNew != null){
			if(ret.textOld.depth > ret.textNew.depth)
				ret.textNew = null;
			else
				ret.textOld = null;
		}
		return ret;
	}
	
	/// <summary>
	/// Check this first; every accessor below reads textOld when textNew is null, so with neither
	/// set they fail instead of returning a default.
	/// </summary>
	public bool IsSet{
		get{ return textOld != null || textNew != null; }
	}
	
	/// <summary>
	/// The s_ methods act as setters because the matching properties only have getters.
	/// </summary>
	public void s_text(string value){
		if(textNew == null)
			textOld.text = value;
		else
			textNew.text = value;
	}
	
	public string text{
		get{
			if(textNew == null)
				return textOld.text;
			else
				return textNew.text;
		}
	}
	
	public void s_color(Color value){
		if(textNew == null)
			textOld.color = value;
		else
			textNew.color = value;
	}
	
	public Color color{
		get{
			if(textNew == null)
				return textOld.color;
			else
				return textNew.color;
		}
	}
	
	public float flexibleHeight{
		get{ 
			if(textNew == null)
				return textOld.flexibleHeight;
			else
				return textNew.flexibleHeight;
		}
	}
	
	public float flexibleWidth{
		get{ 
			if(textNew == null)
				return textOld.flexibleWidth;
			else
				return textNew.flexibleWidth;
		}
	}
	
	public int layoutPriority{
		get{ 
			if(textNew == null)
				return textOld.layoutPriority;
			else
				return textNew.layoutPriority;
		}
	}
	
	public float minHeight{
		get{ 
			if(textNew == null)
				return textOld.minHeight;
			else
				return textNew.minHeight;
		}
	}
	
	public float minWidth{
		get{ 
			if(textNew == null)
				return textOld.minWidth;
			else
				return textNew.minWidth;
		}
	}
	
	public float preferredHeight{
		get{ 
			if(textNew == null)
				return textOld.preferredHeight;
			else
				return textNew.preferredHeight;
		}
	}
	
	public float preferredWidth{
		get{ 
			if(textNew == null)
				return textOld.preferredWidth;
			else
				return textNew.preferredWidth;
		}
	}
	
	public int fontSize{
		get{ 
			if(textNew == null)
				return textOld.fontSize;
			else
				return (int)textNew.fontSize;
		}
	}
	
	/// <summary>
	/// The int widens to float on the new component, so a set followed by a read returns the same
	/// value.
	/// </summary>
	public void s_fontSize(int value){
		if(textNew == null)
			textOld.fontSize = value;
		else
			textNew.fontSize = value;
	}
	
	public bool enabled{
		get{ 
			if(textNew == null)
				return textOld.enabled;
			else
				return textNew.enabled;
		}
	}
	
	public void s_enabled(bool value){
		if(textNew == null)
			textOld.enabled = value;
		else
			textNew.enabled = value;
	}
	
	public RectTransform rectTransform{
		get{
			if(textNew == null)
				return textOld.rectTransform;
			else
				return textNew.rectTransform;
		}
	}
	
	public GameObject gameObject{
		get{
			if(textNew == null)
				return textOld.gameObject;
			else
				return textNew.gameObject;
		}
	}
	
	/// <summary>
	/// Crosses to a new alpha.
	/// </summary>
	/// <param name="alpha">New alpha value for the entry.</param>
	/// <param name="duration">Duration for the transition.</param>
	/// <param name="ignoreTimeScale">Is it time scale independent or not?</param>
	public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale){
		// Fades just the one component chosen, in the same way whichever kind it is.
		if(textNew == null)
			textOld.CrossFadeAlpha(alpha, duration, ignoreTimeScale);
		else
			textNew.CrossFadeAlpha(alpha, duration, ignoreTimeScale);
	}
}

}
