/*
 * A MonoBehaviour holding a private IconEntity reference, whose Start and Update callbacks have
 * empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrderGameNode : MonoBehaviour
{
    #region Public-Methods

    #endregion

    #region MonoBehaviour

    #endregion

    #region Unity-Callbacks

    void Start()
    {
    }

    void Update()
    {
    }

    #endregion

    #region Serialize

    #endregion

    #region Public-Members

    #endregion

    #region Private-Members

    IconEntity iconEntity;

    #endregion
}
