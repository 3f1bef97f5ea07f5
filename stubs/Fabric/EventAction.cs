// Stands in for the Fabric audio middleware's EventAction, what a posted event does.
namespace Fabric
{
    public enum EventAction
    {
        PlaySound,
        StopSound
    }
}
