/// <summary>
/// The shop bundle types: what a bundle holds and which players it is offered to.
/// </summary>
public class BundleCosts
{
    public enum ItemType
    {
        Coins,
        Gems,
        Blueprints,
        Magnet,
        Boost,
        Pickup
    }

    /// <summary>
    /// Payer and Nonpayer limit an offer to that group; All offers it to everyone.
    /// </summary>
    public enum PayerType
    {
        Payer,
        Nonpayer,
        All
    }

    [System.Serializable]
    public class BundleInfo
    {
        public string productID;
        public string androidProductID;

        // Bundle and path of the Sprite shown on the shop tile.
        public string uiArtBundle;
        public string uiArtPath;

        // Loc_Menu line of the bundle's name.
        public int locDocIndex;

        // Parallel arrays: quantities[i] of itemTypes[i].
        public ItemType[] itemTypes;
        public int[] quantities;
    }
}
