/*
 * Pairs an origin grid slot with a destination slot, both set once in the constructor.
 */
using UnityEngine;

public class SideAttack 
{
    public GridSlot attackOrigin;
    public GridSlot attackDestination;

    public SideAttack(GridSlot origin, GridSlot destination)
    {
        attackOrigin = origin;
        attackDestination = destination;
    }
}
