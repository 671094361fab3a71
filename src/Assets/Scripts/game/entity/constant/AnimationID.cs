/// <summary>
/// Two identical enums, one global and one in Ralmero, both numbered from zero.
/// </summary>
public enum AnimationID
{
    EastEnter = 0,
    SouthEastEnter,
}

namespace Ralmero
{
    public enum AnimationID
    {
        EastEnter = 0,
        SouthEastEnter,
    }
}
