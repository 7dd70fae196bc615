/*
 * Holds both players' icon images, sets the client's icon from the character sprite at a given
 * index, and can show an info text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerIcons : MonoBehaviour
{
    // 0 is the host's player, 1 the client's.
    public List<Image> icons;

    [SerializeField] private List<Sprite> clientIcons;
    [SerializeField] private GameObject infoText;

    public void TurnOnInfoText()
    {
        infoText.SetActive(true);
    }

    public void SetupClientIcon(int index)
    {
        icons[1].sprite = clientIcons[index];
    }
}
