/*
 * Holds one captured-piece slot: its piece type, taken flag, sprite and cross marker.
 */
using System;
using UnityEngine;
public class ChessEatenChess : MonoBehaviour
{

    public bool isDeath;

    public ChessType Type;

    public UISprite uiSprite;

    public GameObject ImgX;
    // Use this for initialization
    void Start()
    {

    }
}
