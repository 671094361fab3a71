// Stand-in for PlayMaker's action attributes (ActionCategory, UIHint, RequiredField). They only mark code for
// PlayMaker's editor; nothing at run time reads them.
using System;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		readonly string category;
		public ActionCategoryAttribute(string category) { this.category = category; }
		public string Category { get { return category; } }
	}

	public enum UIHint { Variable, FsmEvent, Description, Tag }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute
	{
		readonly UIHint hint;
		public UIHintAttribute(UIHint hint) { this.hint = hint; }
		public UIHint Hint { get { return hint; } }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute { }
}
