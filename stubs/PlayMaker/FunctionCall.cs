// Stand-in for PlayMaker's FunctionCall: the method a SendMessage action calls.
using System;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class FunctionCall
	{
		public string FunctionName = "";
	}
}
