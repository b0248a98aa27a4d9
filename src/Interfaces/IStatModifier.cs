using PetKar.Entities;

namespace PetKar.Interfaces
{
    /// <summary>
    /// Player state that changes the stats of the vehicle the player rides.
    /// </summary>
    public interface IStatModifier
    {
        void Modify(BaseVehicleStats stats);
    }
}
