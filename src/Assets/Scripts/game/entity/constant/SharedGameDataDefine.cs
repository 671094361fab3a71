/// <summary>
/// Names the five filter keys, numbered 0 to 4 in declared order.
/// </summary>
public enum OtherFilterEnum
{
    level,
    type,
    rare,
    sys_id,
    new_parts
}
