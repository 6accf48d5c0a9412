// Saved by name. ArmyUpgrade relies on the order: every state before Done counts as unfinished
// and is raised to Done once all sub-upgrades are done, while Rented and Premium stay as they are.
public enum UpgradeState
{
    Closed = 0,
    Locked = 1,
    Open = 2,
    Upgrading = 3,
    Done = 4,
    Finished = 5,
    Rented = 6,
    Premium = 7,
}
