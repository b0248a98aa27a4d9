/*
 * An empty subclass that inherits all its behavior from TrialStage.
 */
using PetKar.Entities;
using SpaceGameBase;

namespace PetKar.CoreModule.Stages
{
  public class TestStage : TrialStage
  {
  }
}
