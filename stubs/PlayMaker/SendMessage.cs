// Stand-in for PlayMaker's stock SendMessage action: on entering its state, sends a message (a method name, with its parameter if any) to the machine's own GameObject, then finishes.
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	public class SendMessage : FsmStateAction
	{
		public FunctionCall functionCall = new FunctionCall();

		public override void OnEnter()
		{
			Fsm.Owner.gameObject.SendMessage(functionCall.FunctionName, functionCall.ParameterType == "string" ? functionCall.StringParameter : null, SendMessageOptions.DontRequireReceiver);
			Finish();
		}
	}
}
