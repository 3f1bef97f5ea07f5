/// <summary>
/// Also the index into PanelManager.panels, so the order must match that list.
/// </summary>
public enum PanelID
{
    AgeGate,
    FTUE,
    Garage,
    GarageUpgrades,
    HUD,
    MainMenu,
    MainNav,
    OTAPopup,
    OutOfEnergy,
    Pause,
    RevGame,
    SagaMap,
    UnlockCar,
    UnlockLvlUp
}
