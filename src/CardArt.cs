/*
 * Declares two enums, one public and one internal; members take implicit values counting up from
 * zero in listed order.
 */
namespace TelvaTro
{
    public enum CardArtScene
    {
        Horizontal,
        Vertical,
        VoidResistance,
        VoidJumper,
        VoidDasher,
        VoidLeaper,
        VoidHunter,
        WeakenedVoidBullets,
        VoidMagnet,
        VoidKing
    }

    enum FaceMood
    {
        Curious,
        Sleepy,
        Focused,
        Shocked,
        Grit,
        Hunter,
        Regal,
        Joy
    }
}
