/*
 * Holds a vehicle's debug flag, base translation key, select icon and scene path.
 */
using Godot;
using PetKar.Events;

namespace PetKar.Entities
{
    public struct VehicleInfo
    {
        public bool Debug { get; set; }

        public string BaseTranslationKey { get; set; }

        public string CharacterSelectIcon { get; set; }

        public string ScenePath { get; set; }
    }
}
