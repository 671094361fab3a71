using HutongGames.PlayMaker;

/// <summary>
/// This action will be responsible for group of shop action.
/// 
/// Define event transitions of ORDER:
/// SUCCESS    -> Exit event.
/// CANCELLED  -> Whole page return back.
/// </summary>
[ActionCategory("GameUI")]
public class ShopGroupAction : WDGroupedAction
{    
    [UIHint(UIHint.Variable)]
    public FsmInt shopCategoryIndex = -1;

	protected override void firstPageEntering ()
	{
		base.firstPageEntering ();
	}

	protected override void atBeginLeave (string _executingEvent)
	{
		base.atBeginLeave (_executingEvent);
	}

	protected override void groupFirstPageEntering ()
	{
		base.groupFirstPageEntering ();
	}
}
