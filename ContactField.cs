/// <summary>
/// Contact fields with fixed numeric values from zero to five.
/// </summary>
public enum ContactField
{
  Name = 0,
  City = 1,
  Address = 2,
  Email = 3,
  Work_time = 4,
  Phone_number = 5,
}
