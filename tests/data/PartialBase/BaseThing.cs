/*
 * Empty base class that the PartialMod test data derives from.
 */
namespace PartialBase
{
    public class BaseThing { }
}
