/*
 * Represents one card. Flip toggles it between its icon and a back sprite, a click hands the card
 * to the current player, and Complete marks a matched card as done and disables its button.
 */
using UnityEngine;
using UnityEngine.UI;

public class MemoryNode : MonoBehaviour
{
  public int NodeID {get; set;}

  [SerializeField]
  Sprite flippedSprite, doneSprite;

  [SerializeField]
  GameObject button;

  public bool Visible { get; private set; }

  public IconEntity MyIconEntity { get; private set; }

  // Start is called before the first frame update
  void Start() {
    
  }

  // Update is called once per frame
  void Update() {
    
  }

  public void ChangeSprite(Sprite sprite) {
    this.GetComponent<Image>().sprite = sprite;
  }

  public void SetMyIconEntity(IconEntity iconEntity) {
    MyIconEntity = iconEntity;
  }

  public void Flip() {
    // Visible starts false, so the first Flip shows the icon.
    if(!Visible) {
      ChangeSprite(MyIconEntity.icon);
      Visible = true;
    } else {
      ChangeSprite(flippedSprite);
      Visible = false;
    }
  }

  /// <summary>
  /// Clicks locally, then relays this NodeID; if this was the second card, the end-turn button
  /// appears and the flag is cleared here and through NetworkPlayer.
  /// </summary>
  public void GetClickedNetwork() {
    GetClicked();

    NetworkPlayer.Instance.ClickNode(this.NodeID);
    if(NetworkPlayer.Instance.Game.secondCard) {
      NetworkPlayer.Instance.Game.EnableEndTurnButton();
      NetworkPlayer.Instance.Game.secondCard = false;
      NetworkPlayer.Instance.SecondCardFalse();

    }
  } 

  public void GetClicked() {
    GetClickedBase();
  }

  public void GetClickedBase() {
    Flip();
    MemoryGame.currentPlayer.PickupCard(this);
    // Disabling the button stops the same card being picked twice.
    SwitchButton(false);
  }

  public void Complete() {
    ChangeSprite(doneSprite);
    SwitchButton(false);
  }

  public void SwitchButton(bool on) {
    button.SetActive(on);
  }

  public bool Equals(MemoryNode other) {
    return this.MyIconEntity.Equals(other.MyIconEntity);
  }
}
