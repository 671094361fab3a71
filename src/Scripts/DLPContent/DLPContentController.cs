/*
 * Steps a content object through its lifecycle by sending named events to its FSM. StartInit sends
 * INIT, Init forwards a given event, InitComplete runs initCompleteCallback and then sends DONE,
 * and StartExit sends EXIT. OnWaitForActions and OnEixt only raise their callbacks. The background
 * and BGM come from the DLPContent on this object.
 */
using UnityEngine;
using Twitchy;

public class DLPContentController : MonoBehaviour
{
	#region action

	public System.Action<string> changeActionCallback;
	public System.Action initCompleteCallback;
	public System.Action enterAnimComplete;
  public System.Action exitCallback;

	#endregion

	#region serializable

	[SerializeField]
	private bool needChangeBG;
	[SerializeField]
	private bool needChangeBGM;
	[SerializeField]
	private bool loopBGM;

	[SerializeField]
	private PlayMakerFSM fsm;
	public PlayMakerFSM Fsm
	{
		get
		{
			return fsm;
		}
	}

	#endregion

	private DLPContent targetContent;
	public virtual DLPContent TargetContent
	{
		get
		{
			if (targetContent == null)
			{
				targetContent = gameObject.GetComponent<DLPContent>();
			}
			return targetContent;
		}
	}

	#region monobehaviour method

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDisable()
	{
	}

	#endregion

	#region method

	public virtual void SetupBgAndBgm()
	{
		DLPContent content = TargetContent;
		// The background is replaced only when the flag is on and a sprite is set. The BGM changes
		// only when it differs from the current one, so a track that is already playing is not
		// restarted.
		if (needChangeBG && content.BGSprite != null)
		{
			MainUIController.Instance.BackgroundController.SetMainBG(content.BGSprite);
		}
		if (needChangeBGM && AudioManager.CurrentBGMEnum != content.BGM)
		{
			AudioManager.ChangeBGM(content.BGM, loopBGM);	
		}
	}

	public virtual void StartInit()
	{
		Fsm.SendEvent("INIT");
  }

	public virtual void Init(string completeEvent)
	{
		Fsm.SendEvent(completeEvent);
	}

	public virtual void InitComplete()
	{
		// The callback runs before DONE reaches the FSM.
		if (initCompleteCallback != null)
		{
			initCompleteCallback();
		}
		Fsm.SendEvent("DONE");
  }

	public virtual void OnWaitForActions()
	{
		if (enterAnimComplete != null)
		{
			enterAnimComplete();
		}
  }

	public virtual void StartExit()
	{
		Fsm.SendEvent("EXIT");
	}

	public virtual void OnEixt()
	{
    if(exitCallback != null )
    {
      exitCallback();
    }
	}
  
	public virtual void SendButtonEnent(string eventName)
	{
		SendFsmEvent(eventName);
	}

	public virtual void OnClickMenuOption()
	{
	}

	#endregion

  protected void SendFsmEvent(string eventName)
  {
    Fsm.SendEvent(eventName);
  }
}
