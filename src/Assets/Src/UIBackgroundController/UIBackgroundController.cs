/*
 * Holds the menu background image, an overlay image used to fade between backgrounds, the story
 * avatar image, a background canvas and a particle system, and exposes them to other UI code.
 * SetMainBG either swaps the sprite directly or shows the old sprite on the overlay while the new
 * one goes underneath. When the overlay's color animation reaches On, it hides the overlay and
 * calls the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;
using Twitchy;
using Twitchy.UI;
using TouchScript;

public class UIBackgroundController : MonoBehaviour
{
	
	//main BG
	[SerializeField]
	Image mainBG;


	[SerializeField]
	protected Image mainChangeBG;
	[SerializeField]
	protected Sprite lastMainBGSprite;
	
	//Story Avatar
	[SerializeField]
	protected TwitchyAnimation avatarEnterAnim ;

	[SerializeField]
	Image avatarDisplay;

	[SerializeField]
	protected Canvas can;

	[SerializeField]
	protected ParticleSystem2D bkgdParticleSystem;

	public Image MainBG{
		get{ return mainBG; }
	}

	public Sprite LastMainBGSprite{
		get{ return lastMainBGSprite; }
	}

	public TwitchyAnimation AvatarEnterAnim {
		get{ return avatarEnterAnim; }
	}

	public Canvas Can {
		get{ return can; }
	}

	public ParticleSystem2D BkgdParticleSystem{
		get{ return bkgdParticleSystem; }
	}

	public void SetMainBG(Sprite bgSprite)
	{
		lastMainBGSprite = mainBG.sprite;
		mainBG.sprite = bgSprite;
	}

	public void SetMainBG(Sprite bgSprite , bool _isUseAnimChange)
	{
		SetMainBG( bgSprite , _isUseAnimChange, null );
	}

	public void SetMainBG( Sprite bgSprite , System.Action callback )
	{
		SetMainBG (bgSprite, true, callback);
	}

	/// <summary>
	/// All the overloads end up here, and both paths record the replaced sprite in
	/// lastMainBGSprite.
	/// </summary>
	protected void SetMainBG(Sprite bgSprite , bool _isUseAnimChange , System.Action _callback )
	{
		if(!_isUseAnimChange)
		{
			SetMainBG(bgSprite);
			if(_callback != null)
			{
				_callback();
			}
			return;
		}

		
		mainChangeBG.gameObject.SetActive(true);


		mainChangeBG.sprite = mainBG.sprite ;

		lastMainBGSprite = mainBG.sprite ;

		mainBG.sprite = bgSprite ;


		TwitchyImageColorDynamic colorDynamic = mainChangeBG.gameObject.GetComponent<TwitchyImageColorDynamic>();
		// Resetting to Off first makes the overlay animate from Off to On on every change.
		colorDynamic.CurrentStateIndex = (int)TwitchySpriteAnimationState.Off;
		colorDynamic.AcceptSetRequestedStateIndex((int)TwitchySpriteAnimationState.On , delegate ()
		{
			mainChangeBG.gameObject.SetActive(false);
			if(_callback != null)
			{
				_callback();
			}
		} );



	}

	
	public void SetAvatarVisible(bool _visible)
	{
		avatarDisplay.gameObject.SetActive(false);

		if(avatarDisplay != null)
		{
			avatarDisplay.gameObject.SetActive(_visible);
		}
	}
	
	public void SetAvatar(Sprite avatarSprite , bool visiable){
		avatarDisplay.sprite = avatarSprite ;
		avatarDisplay.SetNativeSize();
		this.SetAvatarVisible(visiable);

	}
	
	public void SetAvatar(int idx, bool _visible){

		this.SetAvatarVisible(_visible);

	}
	
	public void SetAvatarPosition(Vector3 position){
		Vector3 newPosition = this.avatarDisplay.rectTransform.TransformPoint(position);
	}    

	/// <summary>
	/// Reparents with worldPositionStays false, so the object keeps its local position, rotation
	/// and scale under the canvas.
	/// </summary>
	public void AcceptAddGOToBackCanvas( GameObject _go )
	{
		_go.transform.SetParent( this.can.transform , false );

	}
}
