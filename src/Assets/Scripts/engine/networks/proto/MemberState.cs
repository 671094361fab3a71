/*
 * Team membership states as a protobuf enum, numbered 0 to 4. Each OriginalName attribute keeps
 * the schema's upper-case name for its value.
 */
using Google.Protobuf.Reflection;

namespace Com.Dorvivo.Minilegend
{
    public enum MemberState
    {
        [OriginalName("NO_TEAM")] NoTeam = 0,
        [OriginalName("PENDING")] Pending = 1,
        [OriginalName("LEADER")] Leader = 2,
        [OriginalName("SUB_LEADER")] SubLeader = 3,
        [OriginalName("MEMBER")] Member = 4,
    }
}
