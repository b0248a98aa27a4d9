/*
 * Holds two static PriorityEventHandler instances for player setup, each named after its own field
 * through nameof.
 */
using SpaceGameBase.Util;

namespace PetKar.Events
{
    public static class PlayerEvents
        {
            public static PriorityEventHandler InitializeEmptyPlayer = new PriorityEventHandler(nameof(InitializeEmptyPlayer));
            public static PriorityEventHandler InitializePlayerController = new PriorityEventHandler(nameof(InitializePlayerController));
        }
}
