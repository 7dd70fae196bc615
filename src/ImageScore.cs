using System.Collections.Generic;
using UnityEngine;

public class ImageScore : MonoBehaviour {
  List<GameObject> icons;

  // Start is called before the first frame update
  void Start() {
    // Every child becomes a score icon and starts hidden, so the score display begins at zero.
    icons = new List<GameObject>() ;
    for(int i = 0; i < this.transform.childCount; i++) {
      icons.Add(this.transform.GetChild(i).gameObject);
      icons[i].SetActive(false);
    }
  }

  // Update is called once per frame
  void Update()
  {

  }

  /// <summary>
  /// Shows the first score icons and hides the rest; a score above the child count would index past
  /// the list.
  /// </summary>
  public void UpdateScore(int score) {
    for(int i = 0; i < score; i++) {
      icons[i].SetActive(true);
    }

    for(int i = score; i < this.transform.childCount; i++) {
      icons[i].SetActive(false);
    }
  }
}
