// Stand-in for PlayMaker's FunctionCall: the method a SendMessage action calls, and its parameter ("None" or "string").
using System;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class FunctionCall
	{
		public string FunctionName = "";
		public string ParameterType = "None";
		public string StringParameter = "";
	}
}
