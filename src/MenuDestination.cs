/// <summary>
/// Menu screens to go to: start menu, garage, map or upgrades.
/// </summary>
public enum MenuDestination
{
    StartMenu,
    Garage,
    Map,
    Upgrade
}
