/// <summary>
/// Column positions of price rows, passed to LineGet when reading price lines.
/// </summary>
public enum IndexCsvPrice
{
    OfferId = 0,
    Name = 1,
    StoreAvailable = 2,
    StorePrice = 3
}
