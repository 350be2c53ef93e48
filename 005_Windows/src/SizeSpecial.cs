public enum SizeSpecial
{
    Large,
}
