/// <summary>
/// Ten car identifiers, numbered 0 to 9 in declaration order.
/// </summary>
public enum CarName
{
    Lightning,
    Storm,
    Cruz,
    DJ,
    Mater,
    RivertScott,
    Ramone,
    Louise,
    Broadside,
    APB
}
