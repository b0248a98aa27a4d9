/*
 * Holds one static PriorityEventHandler for menu preparation, named after its field.
 */
using SpaceGameBase.Util;

namespace PetKar.Events
{
    public class SceneEvents
    {
        public static PriorityEventHandler PrepareMenus = new PriorityEventHandler(nameof(PrepareMenus));
    }
}
