/*
 * Builds a 24-node board from one of five icon sets and keeps the server and client boards in the
 * same order. Setup picks the set and creates the nodes. The server then doubles and shuffles the
 * icons and writes their set indexes into a synced buffer, and the client rebuilds the same order
 * from that buffer. SetupNodes then hands the icons to the nodes in order, and NodeIDs track list
 * positions for ClickNodeByIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class MemoryGrid : MonoBehaviour {
  [SerializeField]
  GameObject nodePrefab;

  [SerializeField]
  List<IconEntity> possibleNodes;

  [SerializeField]
  List<List<IconEntity>> nodeSets;

  [SerializeField]
  List<IconEntity> nodeSet1, nodeSet2, nodeSet3, nodeSet4, nodeSet5;

  public List<IconEntity> InGameNodes { get; private set; }

  int nodeCount;
  public List<MemoryNode> nodes;

  // Start is called before the first frame update
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {

  }

  /// <summary>
  /// Rebuilt on each call, so index 0 to 4 selects nodeSet1 to nodeSet5.
  /// </summary>
  void SetupNodeSets() {
    nodeSets = new List<List<IconEntity>>();
    nodeSets.Add(nodeSet1);
    nodeSets.Add(nodeSet2);
    nodeSets.Add(nodeSet3);
    nodeSets.Add(nodeSet4);
    nodeSets.Add(nodeSet5);
  }

  public void SetupPossibleNodes(int index) {
    SetupNodeSets();
    possibleNodes = nodeSets[index];
  }

  public void Setup(int setIndex) {
    SetupPossibleNodes(setIndex);
    InGameNodes = new List<IconEntity>();
    // 24 nodes need a set of 12 icons, each placed twice.
    nodeCount = 24;
    nodes = new List<MemoryNode>();
    for (int i = 0; i < nodeCount; i++) {
      Instantiate(nodePrefab, this.transform);
    }

    for (int i = 0; i < nodeCount; i++) {
      nodes.Add(this.transform.GetChild(i).GetComponent<MemoryNode>());
    }
  }

  public void SetupServer(SyncListInt buffer) {
    foreach (IconEntity icon in possibleNodes) {
      for (int i = 0; i < 2; i++) {
        InGameNodes.Add(icon);
      }
    }

    // Indexes are taken after shuffling, so the buffer carries the shuffled order.
    InGameNodes.Shuffle();

    foreach (IconEntity icon in InGameNodes){
      buffer.Add(possibleNodes.IndexOf(icon));
    }
  }

  public void SetupClient(SyncListInt buffer) {
    foreach (int ind in buffer) {
      InGameNodes.Add(possibleNodes[ind]);
    }
  }

  public void SetupNodes() {
    foreach (MemoryNode node in nodes) {
      // Consumes InGameNodes from the front, one icon per node.
      node.SetMyIconEntity(InGameNodes[0]);
      node.NodeID = nodes.IndexOf(node);
      InGameNodes.RemoveAt(0);
    }
    Debug.Log("Setup Complete.");
  }

  public void FlipAll() {
    foreach (MemoryNode memoryNode in nodes) {
      memoryNode.Flip();
    }
  }

  public void TurnNodeButtons(bool on) {
    foreach (MemoryNode memoryNode in nodes) {
      memoryNode.SwitchButton(on);
    }
  }

  public void ExcludeFromNodes (int index) {
    // Later nodes shift down, so their IDs are rewritten to match their new positions.
    nodes.RemoveAt(index);
    foreach (MemoryNode node in nodes) {
      node.NodeID = nodes.IndexOf(node);
    }
  }

  public void ClickNodeByIndex(int index) {
    nodes[index].GetClicked();
  }
}
