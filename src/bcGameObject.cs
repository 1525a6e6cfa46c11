/*
 * Base for level objects. OnInit finds the bcGame and records each child SpriteRenderer's original
 * colour and sort order. SetVisibilityMode uses those records to show the object normally, as a
 * faded ghost behind others, greyed as inactive, or hidden. OnLevelReset is an empty hook for
 * subclasses.
 */
using UnityEngine;

public class bcGameObject : MonoBehaviour 
{
	public enum VisibilityMode
	{
		NORMAL, GHOST, HIDDEN, INACTIVE
	};

	public struct ChildSprite
    {
		public SpriteRenderer sprite;
		public Color color;
		public int sortingOrder;
	};

	protected bcGame game;
	protected VisibilityMode visibilityMode = VisibilityMode.NORMAL;
	/// <summary>
	/// Filled only by OnInit; without it, visibility changes leave the sprite colours untouched.
	/// </summary>
	private System.Collections.Generic.List<ChildSprite> sprites = new System.Collections.Generic.List<ChildSprite>();

	public virtual void OnLevelReset()
	{}

	protected virtual void OnInit()
	{
		game = FindObjectOfType(typeof(bcGame)) as bcGame;

		SpriteRenderer[] sprs = gameObject.GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer spr in sprs)
		{
			ChildSprite obj;
			obj.sprite = spr;
			obj.color = spr.color;
			obj.sortingOrder = spr.sortingOrder;
			sprites.Add(obj);
		}
	}

    public void SetVisibilityMode(VisibilityMode newMode)
    {
		// An unchanged mode is skipped. GHOST places sprites one below the sort order recorded at
		// init, so cycling through the modes never sinks them further.
		if (newMode == visibilityMode)
			return;

		visibilityMode = newMode;

		// HIDDEN disables every child renderer, UI-layer ones included. The other modes re-enable
		// all renderers except those on the "UI" sorting layer, which keep their current state.
		if (newMode == VisibilityMode.HIDDEN)
		{
			Renderer[] rends = gameObject.GetComponentsInChildren<Renderer>();
			foreach (Renderer rend in rends)
			{
				rend.enabled = false;
			}
		}

		if (newMode == VisibilityMode.NORMAL || newMode == VisibilityMode.INACTIVE || newMode == VisibilityMode.GHOST)
		{
			Renderer[] rends = gameObject.GetComponentsInChildren<Renderer>();
			foreach (Renderer rend in rends)
			{
				if (rend.sortingLayerName != "UI")
				{
					rend.enabled = true;
				}
			}
		}

		// Mix the sprite color and order.
		if (newMode == VisibilityMode.GHOST)
    	{
    		// Make characters appear washed out and in the back.
			foreach (ChildSprite spr in sprites)
			{
				spr.sprite.color = new Color(0.4f, 0.5f, 0.9f, 0.25f);
				spr.sprite.sortingOrder = spr.sortingOrder - 1;
			}
    	}
		else if (newMode == VisibilityMode.INACTIVE)
		{
            foreach (ChildSprite spr in sprites)
            {
				spr.sprite.color = new Color(0.8f, 0.8f, 0.8f, 0.4f);
            }
        }
		else
		{ 
			// NORMAL and HIDDEN both restore the recorded colours and order, so a hidden object
			// reappears with its original look.
			foreach (ChildSprite spr in sprites)
			{
				spr.sprite.color = spr.color;
				spr.sprite.sortingOrder = spr.sortingOrder;
			}
		}

        // The drop shadow and the audio source stay enabled only in NORMAL mode.
        DropShadow shadow = GetComponent<DropShadow>();
        if (shadow != null)
        {
			if (visibilityMode == VisibilityMode.NORMAL)
	            shadow.ShowDropShadow();
			else
				shadow.HideDropShadow();
        }

		AudioSource source = GetComponent<AudioSource>();
		if (source != null)
		{
			source.enabled = newMode == VisibilityMode.NORMAL;
		}
	}
}
