namespace PetKar.CoreModule
{
  /// <summary>
  /// The order matters: StatCollectable takes its icon from the stats atlas by this value.
  /// </summary>
  public enum StatType
  {
    TopSpeed,
    Acceleration,
    Charge,
    Boost,
    Turn,
    Health,
    Offense,
    Defense,
    Flight,
  }
}
