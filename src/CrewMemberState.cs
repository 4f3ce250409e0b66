/*
 * Declares a crew member's two enums: rescue state and colour.
 */
namespace PickupTheCrew
{
	public enum CrewMemberState
    {
        AwaitingRescue,
        Rescued
    }
    public enum CrewMemberColour
    {
        LieutenantSky,
        MidshipmanVerde,
        CabinboyCrimson,
        StokerOrange,
        AbleSeamanShockingPink,
        CommanderCustard
    }
}
