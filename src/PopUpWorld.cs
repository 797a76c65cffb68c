/*
 * Pooled floating world label with an optional resource icon, which fades out and then returns
 * itself to the pool. Show takes an instance from the pool and sets its text. OnPop starts the
 * fade, and OnPush resets the alpha, position and icon for reuse. The first instance to wake fills
 * a static sprite table shared by all instances.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PopUpWorld : PoolObject
{
	[SerializeField]
	private Text textObj;

	[SerializeField]
	private float alpha;

	[SerializeField]
	private Image imageObj;
	private static string texturePath = "Textures/Interface/";
	private static Dictionary<string, Sprite> resSprites = new Dictionary<string, Sprite>();

	protected virtual void Awake()
	{
		// The table is static, so only the first Awake while it is empty adds the wood and stone
		// sprites.
		if ( PopUpWorld.resSprites.Count == 0 )
		{
			resSprites.Add( "wood", Singleton<SpritesCollection>.GetInstance().GetSprite( "res_wood" ) );
			resSprites.Add( "stone", Singleton<SpritesCollection>.GetInstance().GetSprite( "res_stone" ) );
		}
	}

	public static PopUpWorld Show( string text, Vector3 position )
	{
		var inst = Pool.Pop<PopUpWorld>( "PopUpWorld" );
		inst.transform.position = position;
		inst.transform.rotation = Quaternion.identity;
		inst.textObj.text = text;
		inst.imageObj.enabled = false;
		return inst;
	}

	public static PopUpWorld Show( string text, Vector3 position, string res )
	{
		var inst = Show( text, position );
		// The key is lower-cased, so "Wood" finds "wood". Any other name makes the dictionary
		// indexer throw KeyNotFoundException.
		inst.imageObj.sprite = resSprites[res.ToLower()];
		inst.imageObj.enabled = true;
		return inst;
	}

	public override void OnPop( bool autoActivate = true )
	{
		base.OnPop( autoActivate );
		StartCoroutine( AlphaChanger() );
	}

	public override void OnPush()
	{
		base.OnPush();
		alpha = 1;
		textObj.rectTransform.anchoredPosition = Vector2.zero;
		imageObj.enabled = false;
	}

	IEnumerator AlphaChanger()
	{
		var color = textObj.color;
		// This loop only reads alpha, copying it onto the text and icon each frame. It ends once
		// alpha falls to Mathf.Epsilon or below, and then the object goes back to the pool.
		while ( alpha > Mathf.Epsilon )
		{
			color.a = alpha;
			textObj.color = color;
			// The icon gets the text's whole colour, not only its alpha.
			if ( imageObj ) imageObj.color = color;
			yield return null;
		}
		Pool.Push<PopUpWorld>( this );
	}
}
