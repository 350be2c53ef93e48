/// <summary>
/// Large is the only member, so default(SizeSpecial) is Large.
/// </summary>
public enum SizeSpecial
{
    Large,
}
