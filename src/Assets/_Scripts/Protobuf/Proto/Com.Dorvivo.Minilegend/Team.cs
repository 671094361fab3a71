/*
 * Defines protobuf message classes for team data. Disband, Disbanded and GetTeamRankingTable have
 * no fields, and GetTeamRanking carries one team id string. TeamRanking holds seven scalar fields
 * plus a repeated list of TeamMember messages, and TeamRankingTable holds a repeated list of
 * TeamRanking. Each class turns itself into protobuf binary with CalculateSize and WriteTo, and
 * rebuilds itself with MergeFrom(CodedInputStream), reached through its static Parser, which
 * builds a fresh instance and feeds it the input. Fields at their default (empty string, zero,
 * empty list) are never written. Because of the nesting, parsing a table parses its rankings, and
 * each ranking parses its members.
 */
namespace Com.Dorvivo.Minilegend {

  #region Messages
  /// <summary>
  /// Message with no fields: it writes zero bytes, every non-null instance equals every other, and
  /// parsing only reads past whatever fields the input holds.
  /// </summary>
  public sealed class Disband : Google.Protobuf.IMessage<Disband> {
    /// <summary>
    /// Shared parser whose factory lambda gives each parse a new empty instance, which
    /// MergeFrom(CodedInputStream) then fills from the input.
    /// </summary>
    private static readonly Google.Protobuf.MessageParser<Disband> _parser = new Google.Protobuf.MessageParser<Disband>(() => new Disband());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.MessageParser<Disband> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      // Index 35 picks this type from the message list of the TeamReflection file descriptor; it
      // must match this message's position there, or reflection and the JSON output of ToString
      // would describe a different type.
      get { return global::Com.Dorvivo.Minilegend.TeamReflection.Descriptor.MessageTypes[35]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      // Forwards to the static descriptor so instance-level and type-level lookups return the same
      // object.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Disband() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Disband(Disband other) : this() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Disband Clone() {
      // There is no state to copy, so the clone is just a new instance built by the copy
      // constructor.
      return new Disband(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // The as cast turns null or an object of another type into null, which the typed overload
      // then rejects.
      return Equals(other as Disband);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(Disband other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // With no fields to compare, equality can fail only on null, never on content.
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // A constant hash keeps GetHashCode consistent with Equals, since all instances compare
      // equal.
      int hash = 1;
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Formats the message as JSON through its descriptor; for this fieldless type the result is
      // an empty JSON object.
      return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Zero matches WriteTo, which emits nothing.
      int size = 0;
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(Disband other) {
      // A null source is ignored rather than throwing.
      if (other == null) {
        return;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, or at the end of an enclosing length-delimited
      // message, and that ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Every tag is unknown to this type, so each field is read past and dropped; malformed
            // bytes still make the stream throw.
            input.SkipLastField();
            break;
        }
      }
    }

  }

  /// <summary>
  /// Same empty shape as Disband, but its descriptor at index 36 keeps the two types distinct to
  /// reflection and JSON, even though both serialize to identical (empty) bytes.
  /// </summary>
  public sealed class Disbanded : Google.Protobuf.IMessage<Disbanded> {
    private static readonly Google.Protobuf.MessageParser<Disbanded> _parser = new Google.Protobuf.MessageParser<Disbanded>(() => new Disbanded());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.MessageParser<Disbanded> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      get { return global::Com.Dorvivo.Minilegend.TeamReflection.Descriptor.MessageTypes[36]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Disbanded() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Disbanded(Disbanded other) : this() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Disbanded Clone() {
      return new Disbanded(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as Disbanded);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(Disbanded other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Any two non-null Disbanded instances are equal.
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Always 0, so a serialized Disbanded is an empty byte sequence.
      int size = 0;
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(Disbanded other) {
      if (other == null) {
        return;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Fields in the input are discarded, not kept for later re-serialization.
            input.SkipLastField();
            break;
        }
      }
    }

  }

  /// <summary>
  /// Message holding a single team id string as field 1.
  /// </summary>
  public sealed class GetTeamRanking : Google.Protobuf.IMessage<GetTeamRanking> {
    private static readonly Google.Protobuf.MessageParser<GetTeamRanking> _parser = new Google.Protobuf.MessageParser<GetTeamRanking>(() => new GetTeamRanking());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.MessageParser<GetTeamRanking> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      // Index 37 must match this message's position in the TeamReflection descriptor's message
      // list.
      get { return global::Com.Dorvivo.Minilegend.TeamReflection.Descriptor.MessageTypes[37]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public GetTeamRanking() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public GetTeamRanking(GetTeamRanking other) : this() {
      // Strings are immutable, so copying the reference is enough for an independent clone.
      teamId_ = other.teamId_;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public GetTeamRanking Clone() {
      return new GetTeamRanking(this);
    }

    /// <summary>Field number for the "team_id" field.</summary>
    public const int TeamIdFieldNumber = 1;
    /// <summary>
    /// Starts as empty rather than null, and the setter keeps it non-null, so the Length checks
    /// below never meet null.
    /// </summary>
    private string teamId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string TeamId {
      get { return teamId_; }
      set {
        // Assigning null throws ArgumentNullException; assign the empty string to clear the field.
        teamId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as GetTeamRanking);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(GetTeamRanking other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String inequality here is ordinal, and an empty id on both sides counts as equal.
      if (TeamId != other.TeamId) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // An empty id leaves the hash at 1, the same as a fresh instance, so a default message and
      // an explicitly cleared one hash alike.
      if (TeamId.Length != 0) hash ^= TeamId.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) {
      // Proto3 default rule: an empty id is omitted entirely, so a reader cannot tell it apart
      // from a field that was never set.
      if (TeamId.Length != 0) {
        // Tag 10 is (field 1 << 3) | wire type 2, which means length-delimited: 1*8+2.
        output.WriteRawTag(10);
        output.WriteString(TeamId);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (TeamId.Length != 0) {
        // One byte for tag 10, plus the length prefix and the UTF-8 bytes; for example, an id of
        // abc adds 1 + 1 + 3 = 5.
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(TeamId);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(GetTeamRanking other) {
      if (other == null) {
        return;
      }
      // Only a non-empty id overwrites, so merging can never clear an id already set here.
      if (other.TeamId.Length != 0) {
        TeamId = other.TeamId;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          // If field 1 appears more than once in the input, the last occurrence wins.
          case 10: {
            TeamId = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// One ranking entry holding EventId, TeamId, RankingPts, Rank, Name, Emblem and Motd as fields 1
  /// to 7, and a repeated Members list of TeamMember messages as field 8.
  /// </summary>
  public sealed class TeamRanking : Google.Protobuf.IMessage<TeamRanking> {
    private static readonly Google.Protobuf.MessageParser<TeamRanking> _parser = new Google.Protobuf.MessageParser<TeamRanking>(() => new TeamRanking());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.MessageParser<TeamRanking> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      // Index 38 must match this message's position in the TeamReflection descriptor's message
      // list.
      get { return global::Com.Dorvivo.Minilegend.TeamReflection.Descriptor.MessageTypes[38]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TeamRanking() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TeamRanking(TeamRanking other) : this() {
      eventId_ = other.eventId_;
      teamId_ = other.teamId_;
      rankingPts_ = other.rankingPts_;
      rank_ = other.rank_;
      name_ = other.name_;
      emblem_ = other.emblem_;
      motd_ = other.motd_;
      // The member list is cloned, so adding or removing members on the copy leaves the source's
      // list unchanged.
      members_ = other.members_.Clone();
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TeamRanking Clone() {
      return new TeamRanking(this);
    }

    /// <summary>Field number for the "event_id" field.</summary>
    public const int EventIdFieldNumber = 1;
    private string eventId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string EventId {
      get { return eventId_; }
      set {
        eventId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "team_id" field.</summary>
    public const int TeamIdFieldNumber = 2;
    private string teamId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string TeamId {
      get { return teamId_; }
      set {
        teamId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "ranking_pts" field.</summary>
    public const int RankingPtsFieldNumber = 3;
    /// <summary>
    /// Sent as an int32 varint, where a negative value costs ten bytes on the wire.
    /// </summary>
    private int rankingPts_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int RankingPts {
      get { return rankingPts_; }
      set {
        rankingPts_ = value;
      }
    }

    /// <summary>Field number for the "rank" field.</summary>
    public const int RankFieldNumber = 4;
    /// <summary>
    /// Zero cannot be told apart from unset: it is neither written nor copied by MergeFrom.
    /// </summary>
    private int rank_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int Rank {
      get { return rank_; }
      set {
        rank_ = value;
      }
    }

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 5;
    private string name_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Name {
      get { return name_; }
      set {
        name_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "emblem" field.</summary>
    public const int EmblemFieldNumber = 6;
    private string emblem_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Emblem {
      get { return emblem_; }
      set {
        emblem_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "motd" field.</summary>
    public const int MotdFieldNumber = 7;
    private string motd_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Motd {
      get { return motd_; }
      set {
        motd_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "members" field.</summary>
    public const int MembersFieldNumber = 8;
    /// <summary>
    /// Codec for field 8. Tag 66 is 8*8+2, so each member is written as its own length-delimited
    /// TeamMember and read back with TeamMember.Parser.
    /// </summary>
    private static readonly Google.Protobuf.FieldCodec<global::Com.Dorvivo.Minilegend.TeamMember> _repeated_members_codec
        = Google.Protobuf.FieldCodec.ForMessage(66, global::Com.Dorvivo.Minilegend.TeamMember.Parser);
    /// <summary>
    /// Readonly and exposed only through a getter, so callers change membership by editing this
    /// list, never by replacing it.
    /// </summary>
    private readonly Google.Protobuf.Collections.RepeatedField<global::Com.Dorvivo.Minilegend.TeamMember> members_ = new Google.Protobuf.Collections.RepeatedField<global::Com.Dorvivo.Minilegend.TeamMember>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Google.Protobuf.Collections.RepeatedField<global::Com.Dorvivo.Minilegend.TeamMember> Members {
      get { return members_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as TeamRanking);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(TeamRanking other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (EventId != other.EventId) return false;
      if (TeamId != other.TeamId) return false;
      if (RankingPts != other.RankingPts) return false;
      if (Rank != other.Rank) return false;
      if (Name != other.Name) return false;
      if (Emblem != other.Emblem) return false;
      if (Motd != other.Motd) return false;
      // List equality compares elements in order, so the same members in a different order make
      // two rankings unequal.
      if(!members_.Equals(other.members_)) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // XOR of each non-default field; fields at their default add nothing, which keeps the hash
      // in step with Equals.
      if (EventId.Length != 0) hash ^= EventId.GetHashCode();
      if (TeamId.Length != 0) hash ^= TeamId.GetHashCode();
      if (RankingPts != 0) hash ^= RankingPts.GetHashCode();
      if (Rank != 0) hash ^= Rank.GetHashCode();
      if (Name.Length != 0) hash ^= Name.GetHashCode();
      if (Emblem.Length != 0) hash ^= Emblem.GetHashCode();
      if (Motd.Length != 0) hash ^= Motd.GetHashCode();
      // The list hash is mixed in unconditionally, unlike the scalar fields above.
      hash ^= members_.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) {
      // Fields are written in field-number order from 1 to 8, each skipped when at its default.
      // CalculateSize must skip exactly the same ones, or the reported size would not match the
      // bytes written.
      if (EventId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(EventId);
      }
      if (TeamId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(TeamId);
      }
      if (RankingPts != 0) {
        // Tag 24 is field 3 with wire type 0 (varint); tag 32 below is field 4 in the same way.
        output.WriteRawTag(24);
        output.WriteInt32(RankingPts);
      }
      if (Rank != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(Rank);
      }
      if (Name.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(Name);
      }
      if (Emblem.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Emblem);
      }
      if (Motd.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(Motd);
      }
      // Writes one tag-66 record per member; an empty list writes nothing.
      members_.WriteTo(output, _repeated_members_codec);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (EventId.Length != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(EventId);
      }
      if (TeamId.Length != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(TeamId);
      }
      if (RankingPts != 0) {
        // Example: RankingPts of 300 needs a two-byte varint, so this adds 1 + 2 = 3.
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt32Size(RankingPts);
      }
      if (Rank != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt32Size(Rank);
      }
      if (Name.Length != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Name);
      }
      if (Emblem.Length != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Emblem);
      }
      if (Motd.Length != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Motd);
      }
      // Adds, for each member, the tag byte, the member's length prefix and the member's own size.
      size += members_.CalculateSize(_repeated_members_codec);
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(TeamRanking other) {
      if (other == null) {
        return;
      }
      // Scalars are copied only when the source holds a non-default value, so a source with an
      // empty Name leaves this Name as it is.
      if (other.EventId.Length != 0) {
        EventId = other.EventId;
      }
      if (other.TeamId.Length != 0) {
        TeamId = other.TeamId;
      }
      if (other.RankingPts != 0) {
        RankingPts = other.RankingPts;
      }
      if (other.Rank != 0) {
        Rank = other.Rank;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.Emblem.Length != 0) {
        Emblem = other.Emblem;
      }
      if (other.Motd.Length != 0) {
        Motd = other.Motd;
      }
      // Members are appended, not replaced, so merging the same source twice duplicates its
      // members.
      members_.Add(other.members_);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          // Each case matches a full tag, meaning field number and wire type together; a known
          // field arriving with another wire type falls to default and is skipped.
          case 10: {
            EventId = input.ReadString();
            break;
          }
          case 18: {
            TeamId = input.ReadString();
            break;
          }
          case 24: {
            RankingPts = input.ReadInt32();
            break;
          }
          case 32: {
            Rank = input.ReadInt32();
            break;
          }
          case 42: {
            Name = input.ReadString();
            break;
          }
          case 50: {
            Emblem = input.ReadString();
            break;
          }
          case 58: {
            Motd = input.ReadString();
            break;
          }
          case 66: {
            // Each tag-66 record parses one TeamMember and appends it, so members spread across
            // the input all collect in arrival order.
            members_.AddEntriesFrom(input, _repeated_members_codec);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Fieldless message at descriptor index 39, with the same empty behaviour as Disband.
  /// </summary>
  public sealed class GetTeamRankingTable : Google.Protobuf.IMessage<GetTeamRankingTable> {
    private static readonly Google.Protobuf.MessageParser<GetTeamRankingTable> _parser = new Google.Protobuf.MessageParser<GetTeamRankingTable>(() => new GetTeamRankingTable());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.MessageParser<GetTeamRankingTable> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      get { return global::Com.Dorvivo.Minilegend.TeamReflection.Descriptor.MessageTypes[39]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public GetTeamRankingTable() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public GetTeamRankingTable(GetTeamRankingTable other) : this() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public GetTeamRankingTable Clone() {
      return new GetTeamRankingTable(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as GetTeamRankingTable);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(GetTeamRankingTable other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Any two non-null instances compare equal.
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      // Zero because WriteTo writes nothing for this type.
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(GetTeamRankingTable other) {
      if (other == null) {
        return;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Every field found is dropped, so this type accepts any well-formed input.
            input.SkipLastField();
            break;
        }
      }
    }

  }

  /// <summary>
  /// Wraps a repeated list of TeamRanking entries as field 1.
  /// </summary>
  public sealed class TeamRankingTable : Google.Protobuf.IMessage<TeamRankingTable> {
    private static readonly Google.Protobuf.MessageParser<TeamRankingTable> _parser = new Google.Protobuf.MessageParser<TeamRankingTable>(() => new TeamRankingTable());
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.MessageParser<TeamRankingTable> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      // Index 40 must match this message's position in the TeamReflection descriptor's message
      // list.
      get { return global::Com.Dorvivo.Minilegend.TeamReflection.Descriptor.MessageTypes[40]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TeamRankingTable() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TeamRankingTable(TeamRankingTable other) : this() {
      // Clones the list, so the copy's rankings can be added or removed without touching the
      // source's list.
      rankings_ = other.rankings_.Clone();
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TeamRankingTable Clone() {
      return new TeamRankingTable(this);
    }

    /// <summary>Field number for the "rankings" field.</summary>
    public const int RankingsFieldNumber = 1;
    /// <summary>
    /// Tag 10 here means field 1, length-delimited. It is the same number GetTeamRanking and
    /// TeamRanking use for their field-1 strings, because tags only need to be unique within one
    /// message.
    /// </summary>
    private static readonly Google.Protobuf.FieldCodec<global::Com.Dorvivo.Minilegend.TeamRanking> _repeated_rankings_codec
        = Google.Protobuf.FieldCodec.ForMessage(10, global::Com.Dorvivo.Minilegend.TeamRanking.Parser);
    private readonly Google.Protobuf.Collections.RepeatedField<global::Com.Dorvivo.Minilegend.TeamRanking> rankings_ = new Google.Protobuf.Collections.RepeatedField<global::Com.Dorvivo.Minilegend.TeamRanking>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public Google.Protobuf.Collections.RepeatedField<global::Com.Dorvivo.Minilegend.TeamRanking> Rankings {
      get { return rankings_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as TeamRankingTable);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(TeamRankingTable other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares rankings element by element in order, down through each ranking's own fields and
      // members.
      if(!rankings_.Equals(other.rankings_)) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      hash ^= rankings_.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) {
      // Writes each ranking as its own tag-10 record, preceded by a length that comes from that
      // ranking's CalculateSize.
      rankings_.WriteTo(output, _repeated_rankings_codec);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      // The sum over all rankings, including their nested member lists; an empty table has size 0.
      size += rankings_.CalculateSize(_repeated_rankings_codec);
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(TeamRankingTable other) {
      if (other == null) {
        return;
      }
      // Appends the source's rankings after the existing ones, with no deduplication by team or
      // event.
      rankings_.Add(other.rankings_);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 10: {
            // A ranking that appears twice in the input is appended again rather than merged into
            // the earlier entry.
            rankings_.AddEntriesFrom(input, _repeated_rankings_codec);
            break;
          }
        }
      }
    }

  }

  #endregion

}
