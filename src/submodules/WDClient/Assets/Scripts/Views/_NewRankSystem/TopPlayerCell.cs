/*
 * Player cell that adds no behaviour to FriendListPlayerCell; its constructor is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopPlayerCell : FriendListPlayerCell
{
    public TopPlayerCell()
    {
    }
}
