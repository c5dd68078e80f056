using UnityEngine;

namespace Seltalia.Client {
    /// <summary>
    /// Plays a sprite sheet by scaling the main texture to one cell and stepping the offset from
    /// cell to cell as time builds up. Start sets the cell size and the first cell. Update advances
    /// frames and writes offset times size to the material.
    /// </summary>
    public class TextureSheetAnimation : MonoBehaviour 
    {
    	public int columns = 1;
    	public int rows = 1;
    	public float secondsPerFrame = 0.1f;
    	public bool randomColumn = false;
    	public bool randomRow = false;
    	public bool singleRow = false;
    
    	Vector2 size = Vector2.zero;
    	Vector2 offset = Vector2.zero;
    	float deltaTime = 0.0f;
    
    	// Use this for initialization
    	void Start() 
    	{
    		var renderer = GetComponent<Renderer>();
    		if (null == renderer)
    		{
    			LoggingBase<UnityEngine.Object>.Fail(this, "TextureSheetAnimation on an object with no renderer, this makes no sense.");
    			return;
    		}
    
    		size = new Vector2(1.0f / columns, 1.0f / rows);
    		renderer.material.SetTextureScale("_MainTex", size);
    
    		offset.x = randomColumn ? RandomUtil.Next(columns) : 0;
    		// UV y grows upward, so row rows-1 is the top of the sheet. Example: 4 columns and 2
    		// rows give a scale of (0.25, 0.5) and a first offset of (0, 0.5).
    		offset.y = randomRow ? RandomUtil.Next(rows) : (rows - 1);
    	}
    
    	void MoveToNextFrame()
    	{
    		deltaTime -= secondsPerFrame;
    		offset.x = Mathf.Repeat(offset.x + 1.0f, columns);
    
    		// Moves down one row each time the column wraps to 0. With singleRow set, only the
    		// starting row cycles.
    		if (!singleRow && offset.x == 0)
    		{
    			offset.y = Mathf.Repeat(offset.y - 1.0f, rows);
    		}
    	}
    	
    	// Update is called once per frame
    	void Update()
    	{
    		var renderer = GetComponent<Renderer>();
    		if (null == renderer)
    		{
    			LoggingBase<UnityEngine.Object>.Fail(this, "TextureSheetAnimation on an object with no renderer, this makes no sense.");
    			return;
    		}
    
    		deltaTime += Time.deltaTime;
    
    		// Leftover time carries over, so a long frame can advance several cells. A
    		// non-positive secondsPerFrame advances exactly one cell per Update.
    		if (secondsPerFrame > 0.0f)
    		{
    			while (deltaTime >= secondsPerFrame)
    			{
    				MoveToNextFrame();
    			}
    		}
    		else
    			MoveToNextFrame();
    
    		renderer.material.SetTextureOffset("_MainTex", Vector2.Scale(offset, size));
    	}
    }
}
