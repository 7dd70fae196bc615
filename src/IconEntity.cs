/*
 * Defines an asset that pairs a name with a sprite; equality is judged by name only.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Icon Entity", menuName = "Icon Entity" )]
public class IconEntity : ScriptableObject {
  public string entityName;
  public Sprite icon;

  public bool Equals(IconEntity other) {
    if(this.entityName == other.entityName) {
      return true;
    } else { return false; }
  }
}
