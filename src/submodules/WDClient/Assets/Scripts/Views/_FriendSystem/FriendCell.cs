/*
 * Friend list cell that adds a rank label and a pending look to the player cell. AcceptSetData
 * fills the name and level through the base, then the rank. Setting CurrentState to Pending shows
 * every object in pendingUIGOAry, and any other state hides them.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendCell : FriendListPlayerCell
{
    protected State currentState;

    protected int rank;
    
    [SerializeField]
    protected GameObject[] pendingUIGOAry;
    [SerializeField]
    protected Text rankText;

    public State CurrentState
    {
        get
        {
            return currentState;
        }

        set
        {
            // Assigning the current value is ignored. Because currentState starts as Default,
            // setting Default on a new cell does not run ReportState, and the pending objects keep
            // their scene state.
            if (value == currentState)
            {
                return;
            }

            currentState = value;
            ReportState();
        }
    }

    public int Rank
    {
        get
        {
            return rank;
        }

        set
        {
            rank = value;

            // The label shows the plain integer, with no padding.
            rankText.text = rank.ToString() ;
        }
    }

    protected void ReportState()
    {
        if (currentState == State.Pending)
        {
        	foreach(var go in pendingUIGOAry)
        	{
        		go.SetActive(true);
        	}
        }
        else
        {
			foreach(var go in pendingUIGOAry)
        	{
        		go.SetActive(false);
        	}
        }
    }

    public override void AcceptSetData(PlayerData _playerData)
    {
        base.AcceptSetData(_playerData);
        Rank = _playerData.Rank;
    }

    public enum State
    {
        Default = 0,
        Pending,
    }
}
