namespace TwitchyConst
{
    /// <summary>The state indices of a selectable cell's UI changer.</summary>
    public enum SelectableState
    {
        Default = 0,
        Focused,
        Equipped,
    }

    /// <summary>The state indices of a part cell's part changer.</summary>
    public enum PartState
    {
        Default = 0,
        Used,
        Equipped,
        New,
    }

    /// <summary>The state indices of a part cell's unable changer.</summary>
    public enum UnableState
    {
        Default = 0,
        Unable,
    }

    /// <summary>The state indices of a part cell's lock changer.</summary>
    public enum LockState
    {
        Default = 0,
        Locked,
    }
}
