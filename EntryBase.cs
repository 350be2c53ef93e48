/*
 * Creation and update timestamps, as protobuf Timestamps, shared by catalog entries.
 */
using Google.Protobuf.WellKnownTypes;

public class EntryBase
{
    public Timestamp UpdatedAt;
    public Timestamp CreatedAt;
}
