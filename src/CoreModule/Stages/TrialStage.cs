/*
 * Derives from Stage and adds no members of its own.
 */
using Godot;
using PetKar.Entities;
using SpaceGameBase;

namespace PetKar.CoreModule.Stages
{
  public class TrialStage : Stage
  {
  }
}
